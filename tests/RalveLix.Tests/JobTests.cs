using Cognex.Vision.ViDiEL;
using Cognex.VisionPro;
using Cognex.VisionPro.Blob;
using Cognex.VisionPro.PMAlign;
using Cognex.VisionPro.SmartLine;
using Cognex.VisionPro.ToolBlock;
using Cognex.VisionPro.Trevista;
using Cognex.VisionPro.ViDiEL;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

namespace RalveLix.Tests
{
    /// <summary>
    /// Stops the ViDi runtime's worker threads once the tests that run ViDi tools are done (a stopped runtime does
    /// not run again in the same process).
    /// </summary>
    public sealed class ViDiRuntime : IDisposable
    {
        public void Dispose() => ViDiTool.Uninitialize();
    }

    [CollectionDefinition("ViDi")]
    public class ViDiCollection : ICollectionFixture<ViDiRuntime>
    {
    }

    /// <summary>
    /// The templates' jobs run on images made here. The licence stand-in refuses every licence, so the licensed
    /// templates get no job: their tests check the refusal and then what is reachable without a job (their tools,
    /// tool results, ViDi results and result sorting).
    /// </summary>
    [Collection("ViDi")]
    public class JobTests
    {
        const string Workspace = "<workspace name='Parts'><stream name='default'>" +
            "<tool name='Analyze' type='Red' threshold='0.5'/><tool name='Classify' type='Green' tags='Dark,Bright'/>" +
            "<tool name='Locate' type='Blue' model='Part'/><tool name='Read' type='BlueRead' text='AB12'/></stream></workspace>";

        static readonly CameraConfig Camera = new CameraConfig { Name = "Cam1" };

        /// <summary>
        /// A black image with white rectangles.
        /// </summary>
        internal static CogImage8Grey Grey(int width, int height, params Rectangle[] bright)
        {
            using (var bitmap = new Bitmap(width, height))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.Black);
                bright.ToList().ForEach(r => graphics.FillRectangle(Brushes.White, r));
                return new CogImage8Grey(bitmap);
            }
        }

        static byte Pixel(CogImage8Grey image, int x, int y)
        {
            using (var memory = image.Get8GreyPixelMemory(CogImageDataModeConstants.Read, 0, 0, image.Width, image.Height))
                return Marshal.ReadByte(memory.Scan0 + y * memory.Stride + x);
        }

        static JobContainer Job(CommonJobConfiguration configuration, params ICogTool[] tools)
        {
            var job = new JobContainer(configuration, Camera);
            var block = new CogToolBlock();
            tools.ToList().ForEach(block.Tools.Add);
            job.ToolBlocks.Add(block);
            Assert.True(configuration.Initialize());
            return job;
        }

        static JobResult Run(JobContainer job, params ICogImage[] images)
        {
            var result = new JobResult();
            result.Images.AddRange(images);
            job.JobConfiguration.RunJob(result);
            return result;
        }

        static ViDiTool ViDi(params ICogImage[] images)
        {
            var tool = new ViDiTool();
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(Workspace)))
                Assert.True(tool.LoadWorkspaceFromStream("Parts", stream));
            tool.InputImage = images[0];
            tool.InputImage2 = images.ElementAtOrDefault(1);
            tool.Run();
            return tool;
        }

        static T Processed<T>(ICogTool tool, CommonJobConfiguration config, JobResult jobResult) where T : ToolResult
        {
            var result = (T)ToolResult.Create(tool, "Block", 0);
            result.ToolRan = true;
            result.Process(tool, null, config, jobResult);
            return result;
        }

        [Fact]
        public void RalveLixJob_RunsItsToolBlockOnTheImage()
        {
            var blob = new CogBlobTool();
            var patMax = new CogPMAlignTool();
            var job = Job(new RalveLixJobConfiguration(), blob, patMax);
            var image = Grey(64, 48);

            var result = Run(job, image);

            Assert.True(result.Passed);
            Assert.Same(image, blob.InputImage);
            Assert.Same(image, patMax.InputImage);
            Assert.Equal(new[] { "CogBlobTool", "CogPMAlignTool" }, result.ToolResults.Select(r => r.ToolName));
            Assert.All(result.ToolResults, r => Assert.True(r.ToolRan && r.Passed));
            Assert.Equal(CogToolResultConstants.Accept, result.ToolBlockResults[job.ToolBlocks[0]]);
        }

        [Fact]
        public void RalveLixJob_FailsOnAFailingTool_NotOnADisabledOne_AndNeedsAToolBlock()
        {
            var classify = new CogClassifyTool();   // not trained: its run ends in Error
            var job = Job(new RalveLixJobConfiguration(), new CogBlobTool(), classify);
            Assert.False(Run(job, Grey(32, 32)).Passed);

            job.ToolBlocks[0].DisabledTools.Add(classify);
            var result = Run(job, Grey(32, 32));
            Assert.True(result.Passed);
            var skipped = result.ToolResults.Single(r => r.ToolName == classify.Name);
            Assert.True(skipped.Skipped && !skipped.ToolRan);

            Assert.False(new JobContainer(new RalveLixJobConfiguration(), Camera).JobConfiguration.Initialize());
        }

        [Fact]
        public void CustomJob_CreatesItsToolBlockAndPassesOnlyOnAccept()
        {
            var job = new JobContainer(new CustomJobConfiguration(), Camera);
            Assert.True(job.JobConfiguration.Initialize());
            var block = job.ToolBlocks[0];
            Assert.Equal("ToolBlock", block.Name);
            block.Inputs.Add(new CogToolBlockTerminal("Image", typeof(ICogImage)));
            block.Tools.Add(new CogSegmentTool());   // rejects an image with bright pixels

            var dark = Run(job, Grey(32, 32));
            Assert.True(dark.Passed);
            Assert.True(dark.ToolResults.Single(r => r.ToolName == "Custom").Passed);
            var bright = Run(job, Grey(32, 32, new Rectangle(8, 8, 8, 8)));
            Assert.False(bright.Passed);
            Assert.False(bright.ToolResults.Single(r => r.ToolName == "Custom").Passed);

            job.ToolBlocks[0] = null;
            Assert.Empty(Run(job, Grey(32, 32)).ToolResults);
            job.JobConfiguration.Initialize();
            Assert.NotNull(job.ToolBlocks[0]);
        }

        [Fact]
        public void ToolInputs_TakeTheBlocksImagesByPositionOrBinding_AndWhenFilteredOnlyOfATypeTheySupport()
        {
            var vidi = new ViDiTool();
            vidi.DataBindings["InputImage"] = "Second";
            var job = Job(new RalveLixJobConfiguration(), vidi, new CogBlobTool());
            job.ToolBlocks[0].Inputs.Add(new CogToolBlockTerminal("Second", typeof(ICogImage)));
            var first = Grey(8, 8);
            var second = Grey(8, 8);
            Run(job, first, second);
            Assert.Same(second, vidi.InputImage);
            Assert.Same(first, ((CogBlobTool)job.ToolBlocks[0].Tools[1]).InputImage);

            GlobalSettings.RegisterCustomTool(typeof(CogTrevistaTool), TrevistaJobConfiguration.GenerateTrevistaProperties());   // takes colour images
            var trevista = new CogTrevistaTool();
            var custom = new JobContainer(new CustomJobConfiguration(), Camera);   // filters connections
            custom.JobConfiguration.Initialize();
            custom.ToolBlocks[0].Inputs.Add(new CogToolBlockTerminal("Image", typeof(ICogImage)));
            custom.ToolBlocks[0].Tools.Add(trevista);
            Bitmap colour = new Bitmap(16, 16);

            Assert.True(Run(custom, new CogImage24PlanarColor(colour)).Passed);
            Assert.False(Run(custom, Grey(16, 16)).Passed);
            Assert.Null(trevista.InputImage);
            Assert.True(Run(Job(new RalveLixJobConfiguration(), new CogTrevistaTool()), Grey(16, 16)).Passed);
        }

        public static IEnumerable<object[]> LicensedTemplates => new CommonJobConfiguration[]
        {
            new ViDiJobConfiguration(), new RalveLixViDiJobConfiguration(), new BeadInspectViDiJobConfiguration(), new EdgeLearningJobConfiguration(),
            new EdgeLearningViDiJobConfiguration(), new TrevistaJobConfiguration(), new TrevistaViDiJobConfiguration()
        }.Select(c => new object[] { c });

        [Theory]
        [MemberData(nameof(LicensedTemplates))]
        public void LicensedTemplate_GetsNoJob(CommonJobConfiguration configuration)
        {
            var refusal = Assert.Throws<InvalidOperationException>(() => new JobContainer(configuration, Camera));
            Assert.Equal($"The {configuration.TemplateName} template is not licensed", refusal.Message);
            Assert.Null(configuration.JobContainer);
        }

        [Fact]
        public void GoingOnline_IsRefusedForAnUnlicensedTemplate()
        {
            Assert.True(new RalveLixJobConfiguration().OkToGoOnline(out string message));
            Assert.False(new TrevistaViDiJobConfiguration().OkToGoOnline(out message));
            Assert.Equal("The TrevistaViDi template is not licensed", message);
        }

        [Fact]
        public void ViDiTool_RunsItsWorkspace_AndItsResultsGiveFeaturesAndGraphics()
        {
            var tool = ViDi(Grey(64, 48, new Rectangle(10, 10, 20, 10)));
            Assert.Equal(CogToolResultConstants.Accept, tool.RunStatus.Result);
            var jobResult = new JobResult();
            Assert.True(Processed<ViDiToolResult>(tool, null, jobResult).Passed);

            var results = jobResult.ToolResults.ToDictionary(r => r.ToolName);
            Assert.All(results.Values, r => Assert.True(r.Passed));
            var region = ((ViDiRedToolResult)results["Analyze"]).Regions.Single();
            Assert.Equal(ViDiResult.Pass, ((ViDiRedToolResult)results["Analyze"]).Result);
            Assert.Equal(4, Utils.CogObjectFromString<CogPolygon>(region.OuterBase64).NumVertices);   // as a result's XML keeps it
            Assert.Equal("Dark", results["Classify"].Features.Single(f => f.Name == "Class").ValueText);
            Assert.Equal(1, results["Locate"].Features.Single(f => f.Name == "MatchCount").Value);
            Assert.Equal("AB12", results["Read"].Features.Single(f => f.Name == "FoundText").ValueText);
            var match = ((ViDiBlueToolResult)results["Locate"]).ViDiMatches.Single();
            Assert.Equal((19.5, 14.5), (match.Pose.TranslationX, match.Pose.TranslationY));
            Assert.Equal(4, jobResult.GraphicCollections.Count(g => g.Name == "ViDi" && g.Type == GraphicType.ImageView));
        }

        [Fact]
        public void ViDiTool_FailsWhenItsToolsFindNothing()
        {
            var tool = ViDi(Grey(64, 48));
            Assert.Equal(CogToolResultConstants.Reject, tool.RunStatus.Result);
            var jobResult = new JobResult();
            Processed<ViDiToolResult>(tool, null, jobResult);

            var results = jobResult.ToolResults.ToDictionary(r => r.ToolName);
            Assert.False(results["Locate"].Passed);
            Assert.Equal(0, results["Locate"].Features.Single().Value);
            Assert.Equal(string.Empty, results["Read"].Features.Single().ValueText);
            int top = 20;
            Assert.Equal("[Read] No Read", ((CogGraphicLabel)((ViDiToolResultBase)results["Read"]).GetCornerGraphics(ref top)[0]).Text);
            Assert.Equal(20 + GlobalSettings.VerticalFontSpacing, top);
            Assert.True(results["Analyze"].Passed);
        }

        [Fact]
        public void ViDiTemplate_WithoutAJob_RefusesToGoOnlineWithoutAWorkspace_AndGivesEachToolItsPostBlockTerminals()
        {
            var config = new ViDiJobConfiguration();
            config.RunJob(new JobResult());   // without a job nothing runs; the configuration gets its ViDi tool
            Assert.False(config.OkToGoOnline(out string message));
            Assert.Equal("No workspace loaded", message);

            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(Workspace)))
                config.ViDiTool.LoadWorkspaceFromStream("Parts", stream);
            config.ViDiTool.InputImage = Grey(64, 48, new Rectangle(10, 10, 20, 10));
            config.ViDiTool.InputImage2 = Grey(64, 48);   // two images: each tool has two views, "Analyze_0" and "Analyze_1"
            config.ViDiTool.Run();
            Assert.Contains("Analyze_1", config.ViDiTool.RedToolResults.Keys);

            var block = new CogToolBlock();
            foreach (var tool in ViDiTool.GetToolListRecursive(config.ViDiTool.Workspace.Streams[0]))
                config.CreateOrUpdatePostProcessingTerminals(null, block, tool);
            Assert.Equal(1, block.Inputs["Analyze_Regions_Count"].Value);
            Assert.Equal("Dark", block.Inputs["Classify_BestTag_Name"].Value);
            Assert.Equal(19.5, block.Inputs["Locate_Matches0_TranslationX"].Value);
            Assert.Equal("AB12", block.Inputs["Read_Matches0_FoundText"].Value);
        }

        [Fact]
        public void AJobsAdditionalFile_CarriesAViDiWorkspace()
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, Workspace);
            var job = new JobContainer(new RalveLixJobConfiguration(), Camera);
            var info = job.AddOrUpdateFilePath("Parts.vrws", path);
            Assert.Same(info, job.AddOrUpdateFilePath("Parts.vrws", path));

            var stream = new MemoryStream();
            Assert.True(job.GetAdditionalFileStream(info, stream));
            stream.Position = 0;
            var tool = new ViDiTool();
            Assert.True(tool.LoadWorkspaceFromStream("Parts", stream));
            Assert.Equal(new[] { "Analyze", "Classify", "Locate", "Read" }, ViDiTool.GetToolListRecursive(tool.Workspace.Streams[0]).Select(t => t.Name));

            File.Delete(path);
            Assert.False(job.GetAdditionalFileStream(info, new MemoryStream()));
            job.DeleteFilePath("Parts.vrws");
            Assert.Empty(job.AdditionalFiles);
        }

        [Fact]
        public void ResultSorter_OrdersViDiMatchesAndRegionsByTheTemplatesMap()
        {
            // The part is at the right of the first image and larger, lower and at the left in the second.
            var tool = ViDi(Grey(64, 48, new Rectangle(40, 5, 10, 10)), Grey(64, 48, new Rectangle(5, 20, 20, 20)));
            var matches = tool.BlueToolResults.SelectMany(r => r.Matches).ToList();
            var regions = tool.RedToolResults.SelectMany(r => r.Regions).ToList();

            var bead = new BeadInspectViDiJobConfiguration();
            var map = bead.CreateResultPointMap(new ResultSorterTool { InputCollection = matches });
            Assert.Equal(new[] { 0, 1 }, map.Keys);
            Assert.Equal((44.5, 9.5), (map[0].X, map[0].Y));

            var sorter = new ResultSorterTool { InputCollection = matches, JobConfiguration = bead, SortBy = ResultSorterTool.SortKey.X };
            sorter.Run();
            Assert.Equal(new[] { matches[1], matches[0] }, sorter.OutputCollection.Cast<ViDiBlueMatch>());

            sorter = new ResultSorterTool { InputCollection = regions, JobConfiguration = new RalveLixViDiJobConfiguration(), SortBy = ResultSorterTool.SortKey.Value };
            regions.Reverse();
            sorter.Run();
            Assert.Equal(new[] { 100.0, 400.0 }, sorter.OutputCollection.Cast<ViDiRegion>().Select(r => r.Area));

            var numbers = new List<int> { 3, 1 };
            sorter = new ResultSorterTool { InputCollection = numbers, JobConfiguration = new RalveLixJobConfiguration() };
            sorter.Run();
            Assert.Same(numbers, sorter.OutputCollection);
        }

        [Fact]
        public void EdgeLearning_RegistersItsTools_AndClassifyResultsFollowTheAcceptClasses()
        {
            var config = new EdgeLearningJobConfiguration();
            Assert.Throws<InvalidOperationException>(() => new JobContainer(config, Camera));
            config.Initialize();   // without a job: registers Classify and Segment
            Assert.Contains(typeof(CogClassifyTool), GlobalSettings.CustomTools.Keys);
            Assert.Equal("Results.Item[0].Heatmap", VisionProToolProperties.ToolProperties[typeof(CogSegmentTool)][1].Path);

            var classify = new CogClassifyTool();
            var pattern = classify.VisionInteropTool.Pattern;
            pattern.AddClass("OK");
            pattern.AddClass("NG");
            pattern.AddTrainItem(pattern.AddImage(CogCoreConverters.MakeIImage(Grey(16, 16))), 0);
            pattern.AddTrainItem(pattern.AddImage(CogCoreConverters.MakeIImage(Grey(16, 16, new Rectangle(0, 0, 16, 16)))), 1);
            pattern.Train();
            classify.InputImage = Grey(16, 16);
            classify.Run();
            config.SetToolBoundSetting(classify, null, "ShowSearchRegion", true);

            var jobResult = new JobResult();
            var result = Processed<ClassifyToolResult>(classify, config, jobResult);
            Assert.True(result.Passed);
            Assert.Equal(("OK", 1.0), (result.Features[0].ValueText, result.Features[1].Value));
            Assert.Equal("Classify", jobResult.GraphicCollections.Single().Name);

            result.Region = new CogRectangle { Width = 16, Height = 16 };
            result.AcceptClasses = new List<string> { "NG" };
            jobResult = new JobResult();
            result.Process(classify, null, config, jobResult);
            Assert.False(result.Passed);
            Assert.Equal(Database.QwxStatus.Bad, result.Features[0].Status);
            Assert.Equal(new[] { "SearchRegion", "Classify" }, jobResult.GraphicCollections.Select(g => g.Name));
            Assert.Equal(CogColorConstants.Cyan, jobResult.GraphicCollections[0].Graphics.OfType<CogRectangle>().Single().Color);
        }

        [Fact]
        public void SegmentResult_FailsOnSegmentedPixels_AndDrawsTheirMaskCroppedToTheRegion()
        {
            var segment = new CogSegmentTool { InputImage = Grey(32, 32, new Rectangle(8, 8, 4, 4)) };
            segment.Run();
            var jobResult = new JobResult();
            Assert.False(Processed<SegmentToolResult>(segment, new EdgeLearningJobConfiguration(), jobResult).Passed);
            var mask = (CogMaskGraphic)jobResult.GraphicCollections.Single(g => g.Name == "Segment").Graphics.Single();
            Assert.Equal((255, 0), (Pixel(mask.Image, 9, 9), Pixel(mask.Image, 20, 20)));

            var result = Processed<SegmentToolResult>(segment, new EdgeLearningJobConfiguration(), new JobResult());
            result.Region = new CogRectangleAffine { CenterX = 10, CenterY = 10, SideXLength = 8, SideYLength = 8 };
            segment.Run();
            jobResult = new JobResult();
            result.Process(segment, null, new EdgeLearningJobConfiguration(), jobResult);
            mask = (CogMaskGraphic)jobResult.GraphicCollections.Single(g => g.Name == "Segment").Graphics.Single();
            Assert.Equal((6, 6, 8, 8), (mask.OffsetX, mask.OffsetY, mask.Image.Width, mask.Image.Height));
            Assert.Equal((255, 0), (Pixel(mask.Image, 3, 3), Pixel(mask.Image, 0, 0)));

            segment.InputImage = Grey(32, 32);
            segment.Run();
            Assert.True(Processed<SegmentToolResult>(segment, new EdgeLearningJobConfiguration(), new JobResult()).Passed);
        }

        [Fact]
        public void Trevista_RegistersItsTools_AndSmartLineAndTrevistaResultsFollowTheirTools()
        {
            var config = new TrevistaJobConfiguration();
            Assert.Throws<InvalidOperationException>(() => new JobContainer(config, Camera));
            config.Initialize();
            Assert.Contains(typeof(EiSmartLineTool), GlobalSettings.CustomTools.Keys);
            Assert.Equal("InputImage", VisionProToolProperties.ToolProperties[typeof(EiSmartLineTool)].Single(p => p.Direction == ToolPropertyDirection.Input).Path);

            var square = Grey(40, 40, new Rectangle(10, 10, 20, 20));   // straight Left and Right edges
            var smartLine = new CogSmartLineTool { InputImage = square };
            smartLine.Run();
            var jobResult = new JobResult();
            var result = Processed<SmartLineToolResult>(smartLine, config, jobResult);
            Assert.True(result.Passed);
            Assert.Equal(new[] { "Left", "Right" }, jobResult.GraphicCollections.SelectMany(g => g.Graphics).OfType<CogGraphicLabel>().Select(l => l.Text));

            var trevista = new CogTrevistaTool { InputImage = square };
            trevista.Run();
            Assert.True(Processed<TrevistaToolResult>(trevista, config, new JobResult()).Passed);
            Assert.False(Processed<SmartLineToolResult>(new CogSmartLineTool { InputImage = Grey(40, 40) }, config, new JobResult()).Passed);
        }

        [Fact]
        public void EiSmartLineTool_SplitsItsSegmentsIntoClassResultsAndUnmatchedOnes()
        {
            // A square whose right edge sticks out for 8 of its 20 rows: only the left edge is straight.
            var tool = new EiSmartLineTool { InputImage = Grey(40, 40, new Rectangle(10, 10, 20, 20), new Rectangle(30, 10, 1, 8)), ShowUnmatchedLineSegments = true };
            tool.Run();
            Assert.Equal(new[] { "Left" }, tool.SmartLineClassResults.Keys);
            var unmatched = tool.SmartLineUnmatchedResults.Single();
            Assert.Equal((30.0, 30.0), (unmatched.StartX, unmatched.EndX));

            var jobResult = new JobResult();
            Assert.True(Processed<EiSmartLineToolResult>(tool, new TrevistaJobConfiguration(), jobResult).Passed);
            Assert.Equal(new[] { "Left", "Unmatched[0]" }, jobResult.GraphicCollections.SelectMany(g => g.Graphics).OfType<CogGraphicLabel>().Select(l => l.Text));
            Assert.Equal(CogColorConstants.DarkRed, unmatched.Color);

            tool.InputImage = Grey(40, 40);
            tool.Run();
            Assert.Empty(tool.SmartLineClassResults);
            Assert.False(Processed<EiSmartLineToolResult>(tool, new TrevistaJobConfiguration(), new JobResult()).Passed);
        }

        [Fact]
        public void EiImage_WrapsGreyAndColourImagesForViDi_AndGreyOnesBack()
        {
            var grey = Grey(5, 3, new Rectangle(1, 1, 2, 1));
            var back = (CogImage8Grey)new EiImage((ViDi2.IImage)new EiImage(grey)).InternalImage;
            Assert.NotSame(grey, back);
            Assert.Equal((255, 0), (Pixel(back, 2, 1), Pixel(back, 3, 1)));

            var deep = new CogImage16Grey(4, 2);
            using (var memory = deep.Get16GreyPixelMemory(CogImageDataModeConstants.Write, 0, 0, 4, 2))
                Marshal.WriteInt16(memory.Scan0 + 2 * (memory.Stride + 3), 1000);
            var wrapped = new EiImage(deep);
            Assert.Equal((1, ViDi2.ImageChannelDepth.Bits16, 8), (wrapped.Channels, wrapped.ChannelDepth, wrapped.Lock.Step));
            var deepBack = (CogImage16Grey)new EiImage((ViDi2.IImage)wrapped).InternalImage;
            using (var memory = deepBack.Get16GreyPixelMemory(CogImageDataModeConstants.Read, 0, 0, 4, 2))
                Assert.Equal(1000, Marshal.ReadInt16(memory.Scan0 + 2 * (memory.Stride + 3)));

            var bitmap = new Bitmap(2, 2);
            bitmap.SetPixel(1, 0, Color.Red);
            var colour = new EiImage(new CogImage24PlanarColor(bitmap));
            Assert.Equal((3, ViDi2.ImageChannelDepth.Bits8), (colour.Channels, colour.ChannelDepth));
            var planes = ((ViDi2.IPlanarImageLock)colour.Lock).PixelDatas;
            Assert.Equal(new byte[] { 0, 0, 255 }, planes.Select(p => Marshal.ReadByte(p + 1)));
            Assert.Throws<NotSupportedException>(() => new EiImage((ViDi2.IImage)colour));
        }
    }
}
