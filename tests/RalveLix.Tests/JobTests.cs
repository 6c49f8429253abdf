/*
 * Runs job templates on synthetic grey images and checks the JobResult each produces. Job and Run
 * keep the order the templates need. First a JobContainer is made for the configuration and
 * camera, then a tool block holding the tools is added, then Initialize is called. Only then does
 * RunJob fill a JobResult that already holds the images. Custom jobs make their own tool block in
 * Initialize, and licensed templates are refused when their JobContainer is constructed.
 */
using Cognex.VisionPro;
using Cognex.VisionPro.Blob;
using Cognex.VisionPro.PMAlign;
using Cognex.VisionPro.ToolBlock;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Reflection;
using TemplateTrayInspect;
using Xunit;

namespace RalveLix.Tests
{
    /// <summary>
    /// The templates' jobs run on images made here. The licence stand-in refuses every licence, so the licensed
    /// templates get no job.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// One camera config shared by every test; no test changes it.
        /// </summary>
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
                // Rectangles are filled white in the order given, so overlapping ones simply
                // merge.
                bright.ToList().ForEach(r => graphics.FillRectangle(Brushes.White, r));
                return new CogImage8Grey(bitmap);
            }
        }

        static JobContainer Job(CommonJobConfiguration configuration, params ICogTool[] tools)
        {
            // The block goes in before Initialize, because a RalveLixJobConfiguration with no
            // block fails to initialize, as the second test shows.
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
            // The images are in the result before the run; the tool block hands them to its tools
            // by position or binding.
            result.Images.AddRange(images);
            job.JobConfiguration.RunJob(result);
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
            // ToolResults keep the tools' order in the block and are named by tool type.
            Assert.Equal(new[] { "CogBlobTool", "CogPMAlignTool" }, result.ToolResults.Select(r => r.ToolName));
            Assert.All(result.ToolResults, r => Assert.True(r.ToolRan && r.Passed));
            Assert.Equal(CogToolResultConstants.Accept, result.ToolBlockResults[job.ToolBlocks[0]]);
        }

        [Fact]
        public void RalveLixJob_FailsOnAFailingTool_NotOnADisabledOne_AndNeedsAToolBlock()
        {
            var sorter = new ResultSorterTool();   // no input collection: its run ends in Error
            var job = Job(new RalveLixJobConfiguration(), new CogBlobTool(), sorter);
            Assert.False(Run(job, Grey(32, 32)).Passed);

            // A disabled tool is reported as skipped and not run, and no longer fails the job.
            job.ToolBlocks[0].DisabledTools.Add(sorter);
            var result = Run(job, Grey(32, 32));
            Assert.True(result.Passed);
            var skipped = result.ToolResults.Single(r => r.ToolName == sorter.Name);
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
            // The block's image input is added as its Inputs editor adds one, and hands the job's image to a tool.
            var inputs = TypeDescriptor.GetProperties(block)["Inputs"].GetEditor(typeof(UITypeEditor));
            // CreateInstance on the editor is non-public, so it is reached by reflection and its
            // result cast to a terminal.
            block.Inputs.Add((CogToolBlockTerminal)inputs.GetType().GetMethod("CreateInstance", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(inputs, new object[] { typeof(CogToolBlockTerminal) }));
            var blob = new CogBlobTool();
            var sorter = new ResultSorterTool { InputCollection = new List<int>() };
            block.Tools.Add(blob);
            block.Tools.Add(sorter);

            // The custom job reports one result named Custom, which passes only while the block
            // ends in Accept. A null InputCollection makes the sorter error and fails the job.
            var accepted = Run(job, Grey(32, 32));
            Assert.True(accepted.Passed);
            Assert.Equal(CogToolResultConstants.Accept, blob.RunStatus.Result);
            Assert.True(accepted.ToolResults.Single(r => r.ToolName == "Custom").Passed);
            sorter.InputCollection = null;
            var error = Run(job, Grey(32, 32));
            Assert.False(error.Passed);
            Assert.False(error.ToolResults.Single(r => r.ToolName == "Custom").Passed);

            // With the block removed, a run yields no tool results instead of throwing, and
            // Initialize puts a new block in its place.
            job.ToolBlocks[0] = null;
            Assert.Empty(Run(job, Grey(32, 32)).ToolResults);
            job.JobConfiguration.Initialize();
            Assert.NotNull(job.ToolBlocks[0]);
        }

        [Fact]
        public void ToolInputs_TakeTheBlocksImagesByPositionOrBinding_AndWhenFilteredOnlyOfATypeTheySupport()
        {
            var tray = new TrayTool();
            // The tray's InspectionInputImage is bound to the terminal named Second; the unbound
            // blob takes the first image.
            tray.DataBindings["InspectionInputImage"] = "Second";
            var blob = new CogBlobTool();
            var custom = new JobContainer(new CustomJobConfiguration(), Camera);   // filters connections
            custom.JobConfiguration.Initialize();
            custom.ToolBlocks[0].Inputs.Add(new CogToolBlockTerminal("Image", typeof(ICogImage)));
            custom.ToolBlocks[0].Inputs.Add(new CogToolBlockTerminal("Second", typeof(ICogImage)));
            custom.ToolBlocks[0].Tools.Add(tray);
            custom.ToolBlocks[0].Tools.Add(blob);
            var first = Grey(8, 8);
            var second = Grey(8, 8);

            Run(custom, first, second);
            Assert.Same(second, tray.InspectionInputImage);
            Assert.Same(first, blob.InputImage);

            // With the second image now a CogImage16Grey, the filtered connection leaves the
            // tray's input null.
            Run(custom, first, new CogImage16Grey(8, 8));   // the tray takes 8-bit grey and colour images
            Assert.Null(tray.InspectionInputImage);
        }

        /// <summary>
        /// Each template becomes its own theory case, with new instances each time the property is
        /// read.
        /// </summary>
        public static IEnumerable<object[]> LicensedTemplates => new CommonJobConfiguration[]
        {
            new ViDiJobConfiguration(), new RalveLixViDiJobConfiguration(), new BeadInspectViDiJobConfiguration(), new EdgeLearningJobConfiguration(),
            new EdgeLearningViDiJobConfiguration(), new TrevistaJobConfiguration(), new TrevistaViDiJobConfiguration(),
            new TrayInspectViDiJobConfiguration(), new TrayInspectELJobConfiguration()
        }.Select(c => new object[] { c });

        [Theory]
        [MemberData(nameof(LicensedTemplates))]
        public void LicensedTemplate_GetsNoJob(CommonJobConfiguration configuration)
        {
            // The constructor throws before the configuration gets a container, so JobContainer
            // stays null.
            var refusal = Assert.Throws<InvalidOperationException>(() => new JobContainer(configuration, Camera));
            Assert.Equal($"The {configuration.TemplateName} template is not licensed", refusal.Message);
            Assert.Null(configuration.JobContainer);
        }

        [Fact]
        public void GoingOnline_IsRefusedForAnUnlicensedTemplate()
        {
            // The refusal reason comes back in message, with the same text as the constructor's
            // exception.
            Assert.True(new RalveLixJobConfiguration().OkToGoOnline(out string message));
            Assert.False(new TrayInspectELJobConfiguration().OkToGoOnline(out message));
            Assert.Equal("The TrayInspectEL template is not licensed", message);
        }
    }
}
