/*
 * Compiles a G code file with an external compiler program and feeds the output either to the SD
 * card file or to the drip feed, as chosen by CompileMode. FileName is picked through
 * GetParameters or through a property grid editor that uses the same dialog settings. doRun hands
 * the paths to ncPod.sendMotionStream, which returns while compilation continues on a background
 * worker.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Design;

namespace TormeNix.ncPod
{
    [TypeConverterAttribute(typeof(CommandConverter))]
    public class CompileGCode : Command
    {
        /// <summary>
        /// Used by the property grid for FileName, with the same dialog settings as GetParameters.
        /// </summary>
        private class GCodeFileNameEditor : System.Windows.Forms.Design.FileNameEditor
        {
            protected override void InitializeDialog(OpenFileDialog dialog)
            {
                base.InitializeDialog(dialog);
                dialog.DefaultExt = "ngc";
                dialog.Filter = "DeskCNC Files|*.dnc|Model Master Files|*.mmg|EMC G Code Files|*.ngc|ISO Files|*.iso|TAP Files|*.tap|All Files|*.*";
                // FilterIndex is one-based, so 6 selects the sixth filter, All Files.
                dialog.FilterIndex = 6;
                dialog.Title = "Select G Code File";
            }
        }

        private MachineDefinition gcodecompilerParameters = new MachineDefinition();
        /// <summary>
        /// The compiler executable is looked for beside the application, and the same startup
        /// folder is passed as the working directory.
        /// </summary>
        private string executablePath = System.Windows.Forms.Application.StartupPath + "\\gcodecompiler.exe";
        private string gCodeFileName;
        private string iniFileName = "ncpod.ini";
        private string logFilePath = "";
        private CompileModeEnum compileMode;
        private string workingDirectoryPath = System.Windows.Forms.Application.StartupPath;

        protected override void doRun()
        {
            // SdCard mode writes to the card file; any other mode streams live through drip
            // feed.
            MotionStream motionStream =
                (CompileMode == CompileModeEnum.SdCard) ? (MotionStream)ncPod.SdCardFile :
                ncPod.DripFeed;

            // sendMotionStream throws InvalidOperationException if a stream is already storing;
            // compile errors surface later only through ncPod.LastException and the log.
            ncPod.sendMotionStream(
                motionStream,
                workingDirectoryPath,
                executablePath,
                ncPod.MachineDefinition,
                gCodeFileName,
                iniFileName,
                logFilePath
                );
        }

        [Category("Parameters"), Editor(typeof(GCodeFileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string FileName
        {
            get
            {
                return gCodeFileName;
            }
            set
            {
                gCodeFileName = value;
            }
        }

        public CompileModeEnum CompileMode
        {
            get
            {
                return compileMode;
            }
            set
            {
                compileMode = value;
            }
        }

        protected override void ncPod_ConditionsChanged(object sender, EventArgs e)
        {
            // Readiness requires the SD card to be ready to store, whatever the compile mode.
            SetIsReady(ApplicationEnabled && TormeNix.ncPod.ncPod.IsSdReadyToStore);
        }

        public override bool GetParameters()
        {
            if (string.IsNullOrEmpty(FileName))
            {
                if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
                    FileName = System.Deployment.Application.ApplicationDeployment.CurrentDeployment.DataDirectory + "\\";
                // Worked case: with no FileName and no network deployment, null plus the literal
                // gives just "square-1mm.ngc", a name relative to the current directory; under
                // network deployment it is placed in the deployment's data directory.
                FileName += "square-1mm.ngc";
            }
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.DefaultExt = "ngc";
                dialog.FileName = FileName;
                dialog.Filter = "DeskCNC Files|*.dnc|Model Master Files|*.mmg|EMC G Code Files|*.ngc|ISO Files|*.iso|TAP Files|*.tap|All Files|*.*";
                dialog.FilterIndex = 6;
                dialog.Title = "Select G Code File";
                // Only a file chosen with OK is compiled; a cancelled dialog returns false.
                if (dialog.ShowDialog() == DialogResult.OK && dialog.FileName != null && dialog.FileName != "")
                {
                    FileName = dialog.FileName;
                    return true;
                }
                return false;
            }
        }
    }
}
