/*
 * Tests the tray templates on drawn images: the arrangements (grid, checkerboard, arc, arc grid,
 * circle, line) that turn an outline into numbered pocket regions, the tray tool's change flags
 * and cloning, and the TrayInspect job that inspects each pocket, checks part presence, counts
 * missing pockets against AcceptableMissing, and builds region images and pocket graphics. Helpers
 * draw tray images, build arrangements the way the editor does, and assemble a job whose pocket
 * scripts pass a pocket when its region image is black at the centre, so each expected verdict
 * follows from which squares were drawn.
 */
using Cognex.VisionPro;
using Cognex.VisionPro.Blob;
using Cognex.VisionPro.ToolBlock;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TemplateTrayInspect;
using Xunit;

namespace RalveLix.Tests
{
    /// <summary>
    /// The tray templates on images made here. A tray of four 16 x 16 pockets in a row at x = 10, 30, 50, 70 (y = 20)
    /// on a white tray; a part is a black square. The pocket inspection and part-present scripts pass a pocket whose
    /// image is black at its centre: a pocket passes inspection, and has its part, when it is black.
    /// </summary>
    public class TrayTests
    {
        /// <summary>
        /// One camera shared by every job built here.
        /// </summary>
        static readonly CameraConfig Camera = new CameraConfig { Name = "Cam1" };

        /// <summary>
        /// A white tray with black parts in the given pockets (1 to 4) and white spots (defects) in others.
        /// </summary>
        static CogImage8Grey Tray(int[] parts, params int[] spots)
        {
            using (var bitmap = new Bitmap(80, 40))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                // A part square starts at x = 20p - 19 and is 18 wide, so part 1 covers x 1 to 18
                // and y 11 to 28 around the pocket centre (10, 20); a spot starts at 20p - 12 and
                // is 4 wide, so spot 1 covers x 8 to 11 and y 18 to 21, whitening the centre pixel
                // while the rest of the pocket stays black.
                parts.ToList().ForEach(p => graphics.FillRectangle(Brushes.Black, 20 * p - 19, 11, 18, 18));
                spots.ToList().ForEach(p => graphics.FillRectangle(Brushes.White, 20 * p - 12, 18, 4, 4));
                // The image is built inside the using blocks, before the bitmap is disposed.
                return new CogImage8Grey(bitmap);
            }
        }

        /// <summary>
        /// An arrangement as the tray editor makes one: chosen from the offered ones by name, with its outline and its
        /// count and optional properties set by their display names.
        /// </summary>
        static TrayExtentsBase Extents(string name, ICogShape outline, params (string Name, object Value)[] properties)
        {
            // The arrangement type is chosen by display name from GetOptions, and Single requires
            // exactly one match.
            var extents = (TrayExtentsBase)Activator.CreateInstance(TrayExtentsBase.GetOptions().Single(o => o.DisplayName == name).ItemType);
            // The outline is set first; each named property is then looked up among the count
            // properties and, failing that, among the optional ones, and set on this arrangement.
            extents.ExtentsShape = outline;
            foreach (var (property, value) in properties)
            {
                (extents.GetCountProperties().TryGetValue(property, out var p) ? p : extents.GetOptionalProperties()[property]).SetValue(extents, value);
            }
            return extents;
        }

        static byte[] Pixels(ICogImage image)
        {
            var bytes = new List<byte>();
            // Each row is read from Scan0 + y × Stride because a row may be padded past its width;
            // the result holds Width × Height bytes in row order.
            using (var memory = ((CogImage8Grey)image).Get8GreyPixelMemory(CogImageDataModeConstants.Read, 0, 0, image.Width, image.Height))
                for (int y = 0; y < image.Height; y++)
                    for (int x = 0; x < image.Width; x++)
                        bytes.Add(Marshal.ReadByte(memory.Scan0 + y * memory.Stride + x));
            return bytes.ToArray();
        }

        /// <summary>
        /// Dividing by π/2 and rounding to 9 places makes, for example, a computed -π/2 compare
        /// equal to -1.
        /// </summary>
        static double QuarterTurns(double radians) => Math.Round(radians / (Math.PI / 2), 9);

        /// <summary>
        /// Rounding to 6 places lets exact expected coordinates match despite floating-point error.
        /// </summary>
        static (double X, double Y) Centre(CogRegionAndLabel r) => (Math.Round(r.Centroid.TranslationX, 6), Math.Round(r.Centroid.TranslationY, 6));

        /// <summary>
        /// A pocket script that passes the pocket when the centre of the image in its block's input is black.
        /// </summary>
        static string CentreIsBlack(int block) =>
            $"using (var m = ((CogImage8Grey)JobContainer.ToolBlocks[{block}].Inputs[0].Value).Get8GreyPixelMemory(CogImageDataModeConstants.Read, 8, 8, 1, 1))\n" +
            "    PocketPassed = System.Runtime.InteropServices.Marshal.ReadByte(m.Scan0) == 0;\n";

        /// <summary>
        /// A TrayInspect job whose tray definitions block holds one tray of four rectangle pockets, taking the
        /// inspection image and the part-present image from the pre-processing block's two image inputs.
        /// </summary>
        static JobContainer TrayJob(TrayInspectJobConfiguration configuration)
        {
            // The configuration is initialized after the container is built, and the test requires
            // this to succeed before the blocks are filled.
            var job = new JobContainer(configuration, Camera);
            Assert.True(configuration.Initialize());
            // The outline has centre (40, 25) and sides 60 and 10, so x runs 10 to 70 and four
            // columns land 60 / 3 = 20 apart at 10, 30, 50, 70; each 16 × 16 region's centre pixel
            // is (8, 8), the one CentreIsBlack reads.
            var tray = new TrayTool
            {
                Name = "Tray",
                InspectionExtents = Extents("Grid", new CogRectangleAffine { CenterX = 40, CenterY = 25, SideXLength = 60, SideYLength = 10 },
                    ("# Cols", 4), ("# Rows", 1)),
                InspectionRegionShape = new TrayRegionRectangle { Width = 16, Height = 16 }
            };
            // Block 1 holds the tray definitions; block 0 gets a second image input for the
            // part-present image; blocks 2 and 3 run the inspection and part-present scripts on
            // each pocket's region image.
            job.ToolBlocks[1].Tools.Add(tray);
            job.ToolBlocks[0].Inputs.Add(new CogToolBlockTerminal("PartPresentImage", typeof(ICogImage)));
            configuration.InspectScripts.Code = CentreIsBlack(2);
            configuration.PartPresentScripts.Code = CentreIsBlack(3);
            return job;
        }

        static JobResult Run(JobContainer job, ICogImage inspection, ICogImage partPresent)
        {
            var result = new JobResult();
            // Images are added in the order of block 0's inputs: inspection first, then
            // part-present.
            result.Images.AddRange(new[] { inspection, partPresent });
            job.JobConfiguration.RunJob(result);
            return result;
        }

        [Fact]
        public void TrayGeometry_AGridGivesItsNumberedPocketsWithTheChosenRegion()
        {
            // The outline spans x 10 to 50 and y 10 to 30; pocket centres fall on its edges, 40 /
            // 2 = 20 apart across and 20 / 1 = 20 down, numbered row by row from 1.
            var outline = new CogRectangleAffine { CenterX = 30, CenterY = 20, SideXLength = 40, SideYLength = 20 };
            var grid = Extents("Grid", outline, ("# Cols", 3), ("# Rows", 2));
            var pockets = grid.GetRegions(new TrayRegionCircle { Diameter = 8 }).ToList();

            Assert.Equal(new[] { "1", "2", "3", "4", "5", "6" }, pockets.Select(p => p.Name));
            Assert.Equal(new[] { (10.0, 10.0), (30.0, 10.0), (50.0, 10.0), (10.0, 30.0), (30.0, 30.0), (50.0, 30.0) }, pockets.Select(Centre));
            // Pocket 5 sits at (30, 30), and a circle region of diameter 8 has radius 4.
            var circle = (CogCircle)pockets[4].Region.Value;
            Assert.Equal((30.0, 30.0, 4.0), (circle.CenterX, circle.CenterY, circle.Radius));
            Assert.Equal(6, grid.RegionCount);
        }

        [Fact]
        public void TrayGeometry_CheckerboardKeepsAlternateCells_OffsetFirstRowSwapsThem()
        {
            var outline = new CogRectangleAffine { CenterX = 30, CenterY = 20, SideXLength = 40, SideYLength = 20 };
            // A checkerboard keeps the cells (0,0), (2,0) and (1,1) of the 3 × 2 grid and numbers
            // them 1 to 3.
            var grid = Extents("Grid", outline, ("# Cols", 3), ("# Rows", 2), ("Checkerboard", true));
            Assert.Equal(new[] { (10.0, 10.0), (50.0, 10.0), (30.0, 30.0) }, grid.GetRegions(null).Select(Centre));
            Assert.Equal(new[] { "1", "2", "3" }, grid.GetRegions(null).Select(p => p.Name));

            // Offset First Row keeps the other cells: (1,0), (0,1) and (2,1).
            grid.GetOptionalProperties()["Offset First Row"].SetValue(grid, true);
            Assert.Equal(new[] { (30.0, 10.0), (10.0, 30.0), (50.0, 30.0) }, grid.GetRegions(null).Select(Centre));
        }

        [Fact]
        public void TrayGeometry_ArcArcGridAndCircleRotateRectanglesToTheTangentWhenAsked_ALineDoesNot()
        {
            var rectangle = new TrayRegionRectangle { Width = 20, Height = 10 };
            // An arc of radius 50 around (100, 100) spanning π with 3 pockets includes both ends,
            // so angles 0, π/2 and π give (150, 100), (100, 150) and (50, 100).
            var arc = Extents("Arc", new CogCircularArc { CenterX = 100, CenterY = 100, Radius = 50, AngleSpan = Math.PI }, ("Count", 3));
            Assert.Equal(new[] { (150.0, 100.0), (100.0, 150.0), (50.0, 100.0) }, arc.GetRegions(rectangle).Select(Centre));
            // Without the option every rectangle is unrotated.
            Assert.All(arc.GetRegions(rectangle), p => Assert.Equal(0, ((CogRectangleAffine)p.Region.Value).Rotation));
            arc.GetOptionalProperties()["Rotate Rectangle Regions"].SetValue(arc, true);
            var rotated = arc.GetRegions(rectangle).Select(p => (CogRectangleAffine)p.Region.Value).ToList();
            // With the option each rectangle turns to the tangent, its pocket's angle minus π/2:
            // -1, 0 and 1 quarter turns, while the middle one keeps its 20 × 10 sides at (100,
            // 150).
            Assert.Equal(new[] { -1.0, 0, 1 }, rotated.Select(r => QuarterTurns(r.Rotation)));
            Assert.Equal((100.0, 150.0, 20.0, 10.0),
                (rotated[1].CenterX, Math.Round(rotated[1].CenterY, 9), rotated[1].SideXLength, rotated[1].SideYLength));

            // The annulus lies around the origin with outer radius 100 and inner radius 100 × 0.5
            // = 50, spanning π/2; the outer row comes first, (100, 0) and (0, 100), then the
            // inner, (50, 0) and (0, 50), with the same tangent rotations on both rows.
            var annulus = new CogCircularAnnulusSection { Radius = 100, RadialScale = 0.5, AngleSpan = Math.PI / 2 };
            var arcGrid = Extents("Arc Grid", annulus, ("# Cols", 2), ("# Rows", 2), ("Rotate Rectangle Regions", true));
            Assert.Equal(new[] { (100.0, 0.0), (0.0, 100.0), (50.0, 0.0), (0.0, 50.0) }, arcGrid.GetRegions(rectangle).Select(Centre));
            Assert.Equal(new[] { -1.0, 0, -1, 0 },
                arcGrid.GetRegions(rectangle).Select(p => QuarterTurns(((CogRectangleAffine)p.Region.Value).Rotation)));

            // A closed circle divides 2π by the count without repeating its start, so 4 pockets
            // sit a quarter turn apart at radius 10; here the rotation is read from each pocket's
            // centroid.
            var circle = Extents("Circle", new CogEllipse { RadiusX = 10, RadiusY = 10 }, ("Count", 4), ("Rotate Rectangle Regions", true));
            Assert.Equal(new[] { (10.0, 0.0), (0.0, 10.0), (-10.0, 0.0), (0.0, -10.0) }, circle.GetRegions(rectangle).Select(Centre));
            Assert.Equal(new[] { -1.0, 0, 1, 2 }, circle.GetRegions(rectangle).Select(p => QuarterTurns(p.Centroid.Rotation)));

            // A line places 4 pockets evenly from (0, 0) to (30, 30), both ends included, 10 apart
            // on each axis, and its rectangles stay unrotated.
            var line = Extents("Line", new CogLineSegment { EndX = 30, EndY = 30 }, ("Count", 4));
            Assert.Equal(new[] { (0.0, 0.0), (10.0, 10.0), (20.0, 20.0), (30.0, 30.0) }, line.GetRegions(rectangle).Select(Centre));
            Assert.All(line.GetRegions(rectangle), p => Assert.Equal(0, ((CogRectangleAffine)p.Region.Value).Rotation));
        }

        [Fact]
        public void TrayTool_ReportsShapeEditsOfDefaultOrCopiedLayoutsAndCountChanges_ALayoutIsClearedWithNull()
        {
            var tray = new TrayTool { InspectionExtents = Extents("Arc Grid", null) };
            // SetDefaultExtents gives the empty layout its shape, and the part-present layout is a
            // copy of it.
            tray.InspectionExtents.SetDefaultExtents(40, 20, 80, 40);
            tray.PartPresentExtents = tray.InspectionExtents.Copy();
            long flags = 0;
            // The handler ORs the flags of every event, so the assertion sees their union.
            tray.Changed += (s, e) => flags |= e.StateFlags;

            ((CogCircularAnnulusSection)tray.InspectionExtents.ExtentsShape).CenterX += 5;
            ((CogCircularAnnulusSection)tray.PartPresentExtents.ExtentsShape).Radius += 5;
            // Editing the shape of either layout, including the copy, is reported under that
            // layout's own flag.
            Assert.Equal(TrayTool.SfInspectionExtents | TrayTool.SfPartPresentExtents, flags);

            flags = 0;
            // Changing the inspection layout's column count reports both flags.
            tray.InspectionExtents.GetCountProperties()["# Cols"].SetValue(tray.InspectionExtents, 5);
            Assert.Equal(TrayTool.SfInspectionExtents | TrayTool.SfPartPresentExtents, flags);

            tray.PartPresentExtents = null;   // cleared
            Assert.Null(tray.PartPresentExtents);
        }

        [Fact]
        public void TrayTool_ACloneKeepsTheTraysSettings_AlsoWithTheDynamicArrayAndNoLayout()
        {
            var image = new CogImage8Grey(8, 8);
            var tray = new TrayTool
            {
                UseDynamicLocationArray = true, IndependentPartPresentRegions = true, InspectionInputImage = image, PartPresentInputImage = image,
                InspectionRegionShape = new TrayRegionRectangle { Width = 6 }, PartPresentRegionShape = new TrayRegionCircle { Diameter = 4 }
            };
            // The clone is made through ICloneable.
            var clone = (TrayTool)((ICloneable)tray).Clone();

            Assert.True(clone.UseDynamicLocationArray && clone.IndependentPartPresentRegions);
            // The input images are shared by reference, and the region shapes keep their sizes.
            Assert.Same(image, clone.InspectionInputImage);
            Assert.Same(image, clone.PartPresentInputImage);
            Assert.Equal(6, ((TrayRegionRectangle)clone.InspectionRegionShape).Width);
            Assert.Equal(4, ((TrayRegionCircle)clone.PartPresentRegionShape).Diameter);
            // A tool with no layout clones to one with none.
            Assert.Null(clone.InspectionExtents);
        }

        [Fact]
        public void TrayInspectJob_InspectsEachPocket_ChecksPartPresentOnTheFailedOnes_AndToleratesAcceptableMissing()
        {
            var config = new TrayInspectJobConfiguration { AcceptableMissing = 1 };
            var job = TrayJob(config);
            var updates = 0;
            // Counts JobResultUpdated events; one run must raise it once.
            config.JobResultUpdated += (s, e) => updates++;

            // Pocket 3 is empty in both images: it fails inspection, has no part and is missing.
            var result = Run(job, Tray(new[] { 1, 2, 4 }), Tray(new[] { 1, 2, 4 }));

            // Pocket 3 fails inspection and its part-present check finds no part, so it is missing
            // and within the allowance of 1, and the job passes.
            Assert.True(result.Passed);
            // Each pocket result is named after the tray, a dot and the pocket number, with the
            // tray as its parent.
            Assert.Equal(new[] { "Tray.1", "Tray.2", "Tray.3", "Tray.4" },
                result.ToolResults.Where(r => r.ParentName == "Tray").Select(r => r.ToolName));
            Assert.Equal(new[] { true, true, false, true }, result.ToolResults.Where(r => r.ParentName == "Tray").Select(r => r.Passed));
            // After the run the configuration lists the tray and its 4 regions.
            Assert.Equal(new List<string> { "Tray" }, config.TrayNames);
            Assert.Equal(4, config.RegionCounts["Tray"]);
            Assert.Equal(1, updates);

            // A part with a defect (pocket 2) is there but fails: the job fails.
            Assert.False(Run(job, Tray(new[] { 1, 2, 4 }, 2), Tray(new[] { 1, 2, 4 })).Passed);
        }

        [Fact]
        public void TrayInspectJob_MissingPocketsCountAgainstAcceptableMissing_InEachPartPresentMode()
        {
            var config = new TrayInspectJobConfiguration();
            var job = TrayJob(config);
            // Pocket 3 is empty; pocket 4 looks fine to inspection but the part-present image shows no part.
            var inspection = Tray(new[] { 1, 2, 4 });
            var partPresent = Tray(new[] { 1, 2 });

            // Traced with pocket 3 empty in both images and pocket 4 empty only in the
            // part-present one: Normal checks part presence only on the failed pocket 3, so 1 is
            // missing; All checks every pocket, so pocket 4 fails too and 2 are missing; None
            // never checks, so the failed pocket 3 counts as a failure that no allowance excuses.
            foreach (var (mode, acceptable, passed, pockets) in new[]
            {
                (TrayPartPresentMode.Normal, 0, false, "TTFT"), (TrayPartPresentMode.Normal, 1, true, "TTFT"),
                (TrayPartPresentMode.All, 1, false, "TTFF"), (TrayPartPresentMode.All, 2, true, "TTFF"),
                (TrayPartPresentMode.None, 5, false, "TTFT"),
            })
            {
                // The same job is rerun with each mode and allowance.
                config.PartPresentCheckMode = mode;
                config.AcceptableMissing = acceptable;
                var result = Run(job, inspection, partPresent);
                Assert.Equal(passed, result.Passed);
                Assert.Equal(pockets, string.Concat(result.ToolResults.Where(r => r.ParentName == "Tray").Select(r => r.Passed ? "T" : "F")));
            }
        }

        [Fact]
        public void TrayInspectJob_WithoutAPartPresentImage_TheFailedPocketsBlockRunsWithoutAnImage_AndThePocketIsMissing()
        {
            var config = new TrayInspectJobConfiguration { AcceptableMissing = 1 };
            var job = TrayJob(config);
            // With the input removed, the part-present block gets no image, and its script is
            // emptied so nothing reads one.
            job.ToolBlocks[0].Inputs.Remove("PartPresentImage");   // no part-present image chosen
            config.PartPresentScripts.Code = "";
            var blob = new CogBlobTool();
            job.ToolBlocks[3].Tools.Add(blob);

            var result = Run(job, Tray(new[] { 1, 2, 4 }), Tray(new[] { 1, 2, 4 }));

            // The blob tool in block 3 was given no input image, yet pocket 3 still counts as
            // missing.
            Assert.Null(blob.InputImage);
            Assert.True(result.Passed);   // pocket 3 is missing, which AcceptableMissing allows
            Assert.Equal(new[] { true, true, false, true }, result.ToolResults.Where(r => r.ParentName == "Tray").Select(r => r.Passed));
        }

        [Fact]
        public void TrayInspectJob_RegionImagesAndPocketGraphicsFollowTheSelectionAndDisplayMode()
        {
            var config = new TrayInspectJobConfiguration { AcceptableMissing = 1 };
            var job = TrayJob(config);
            // The inspection image has parts 1, 2 and 4; the part-present image has only 1 and 2.
            var result = Run(job, Tray(new[] { 1, 2, 4 }), Tray(new[] { 1, 2 }));

            // true selects the part-present image; pockets are numbered from 1, so pocket 5 is
            // past the 4 pockets and gives null.
            var image = config.GetRegionImage(false, "Tray", 3);
            Assert.Equal((16, 16), (image.Width, image.Height));
            Assert.All(Pixels(image), p => Assert.Equal(255, p));   // the empty pocket shows the white tray
            // Pocket 4 is black in the inspection image and white in the part-present image.
            Assert.All(Pixels(config.GetRegionImage(false, "Tray", 4)), p => Assert.Equal(0, p));
            Assert.All(Pixels(config.GetRegionImage(true, "Tray", 4)), p => Assert.Equal(255, p));
            Assert.Null(config.GetRegionImage(false, "Tray", 5));
            // With extraction turned off, no region image is returned.
            config.DoNotExtractRegionImages = true;
            Assert.Null(config.GetRegionImage(false, "Tray", 1));

            // The run leaves one POCKETS collection per pocket.
            List<GraphicCollection> Pockets() => result.GraphicCollections.Where(g => g.Name == "POCKETS").ToList();
            // Passed pockets are drawn as Accept; the missing pocket 3 has a yellow outline first
            // and its label "3" second.
            Assert.Equal(new[] { true, true, false, true }, Pockets().Select(g => g.Type == GraphicType.Accept));
            Assert.Equal(CogColorConstants.Yellow, Pockets()[2].Graphics[0].Color);
            Assert.Equal("3", ((CogGraphicLabel)Pockets()[2].Graphics[1]).Text);

            // In FailOnly mode without labels, after a selection change only one collection
            // remains: an image view holding just the outline.
            config.DisplayMode = TrayDisplayMode.FailOnly;
            config.DisplayLabels = false;
            config.RegionSelectionChanged("Tray", 0);
            Assert.Equal(GraphicType.ImageView, Pockets().Single().Type);
            Assert.Single(Pockets().Single().Graphics);
            config.DisplayMode = TrayDisplayMode.All;
            // In All mode, selecting 2 shows pocket 2, whose corner is its centre x of 30 minus
            // half the 16-wide region, which gives 22.
            config.RegionSelectionChanged("Tray", 2);
            Assert.Equal(22, ((CogRectangleAffine)Pockets().Single().Graphics[0]).CornerOriginX);
        }

        [Fact]
        public void PocketScript_ReadsAndSetsThePocketVerdict_WhichIsListedAfterTheJobVerdict()
        {
            var config = new TrayInspectJobConfiguration();
            var job = TrayJob(config);
            // Pocket scripts are built on TrayScriptObject.
            Assert.Equal(typeof(TrayScriptObject), config.InspectScripts.ScriptObjectBaseType);
            // The appended line runs after the centre test and flips each verdict.
            config.InspectScripts.Code += "PocketPassed = !PocketPassed;";
            // Parts are drawn in pockets 1 to 3, so pocket 4 is empty.
            var result = Run(job, Tray(new[] { 1, 2, 3 }), Tray(new[] { 1, 2, 3 }));

            // The script turns each verdict: the pockets with their part fail, the empty one passes.
            Assert.Equal(new[] { false, false, false, true }, result.ToolResults.Where(r => r.ParentName == "Tray").Select(r => r.Passed));
            Assert.False(result.Passed);

            // A script object built from the result lists its common functions in order, the job
            // verdict and then the pocket verdict, whose node is named PocketPassed.
            var script = new TrayScriptObject(result, job);
            var functions = new TreeNode();
            script.GetCommonFunctions(functions, job);
            Assert.Equal(new[] { "Job Passed", "Pocket Passed" }, functions.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal("PocketPassed", functions.Nodes[1].Name);
        }
    }
}
