/*
 * Implements the ISaGRAF 5 CAM library for a Micro800 project. The constructor subscribes the
 * instance to the CCW shell utilities' event listener, and Dispose removes that subscription.
 * MakeNameFromWiringProtocol turns point wiring strings into IO variable names. ValidateProject
 * checks, in order, a pending type-version exception, the device product ID and the
 * ProjectFileValid flag, reporting the first failure as a numeric flag plus a message. The class
 * also switches the controller online or offline before debugging, serves a lazily created
 * Micro800Factory through its service lookup, and lists the Function-class symbol-table variable
 * names for the variable marker.
 */
using FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsWinFormGUI;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsWinFormGUI.ProjectSetting;
using FenlevioAutomation.ConnectedComponentsWorkbench.Utilities;
using ISaGRAF.Acf;
using ISaGRAF.Acf.Authoring.Application;
using ISaGRAF.Acf.Control;
using ISaGRAF.Acf.Control.Aam;
using ISaGRAF.Acf.Control.Iec61131.Aam;
using ISaGRAF.Acf.Core.Authoring;
using ISaGRAF.Acf.VsxBase.Project;
using ISaGRAF.ISaGRAF5.Control;
using ISaGRAF.ISaGRAF5.Control.Iec61131;
using ISaGRAF.Workbench.Aam;
using FenlevioAutomation.ConnectedComponentsWorkbench.Logger;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWSingletons;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800Controller;
using SELDALOR.Micro800Controller;
using SELDALOR.Micro800.Globalization;
using SELDALOR.BuildTask;
using SELDALOR.RunModeDownload.VariableMarker;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using SELDALOR.CatalogService;
using Microsoft.VisualStudio.Shell;
using Micro800Factory = SELDALOR.Vsx.Micro800Factory;

namespace SELDALOR.Micro800CamLibrary
{
    public class Micro800CamLibrary : Isa5Library, IDeviceCatalogCompatibility, IVariableConsumer
    {
        /// <summary>
        /// Stays empty until ValidateProject stores the product version it was given.
        /// </summary>
        private string ccwSoftwareVersion = String.Empty;

        public Micro800CamLibrary(IServiceProvider host)
            : base(host)
        {
            // The shell utility service may be absent, so registration is skipped when the lookup
            // returns null.
            var ccwShellUtility = CCWSingleton.Instance.GetServiceProvider
                                    (CCWSingleton.Provider_CCWShellUtilities) as ICCWShellUtilities;

            if (ccwShellUtility != null)
            {
                ccwShellUtility.RegisterToEventListener(this);
            }
        }


        /// <summary>
        /// Parses wiring such as "%IX101.2.5" into Direction I, DataType X, Complex 101, Simple 2
        /// and Channel 5; for "%IX0.3" the optional Complex part cannot match, so only Simple 0 and
        /// Channel 3 are captured.
        /// </summary>
        private static Regex NamingRegex = new Regex("\\A%(?<Direction>I|Q)(?<DataType>[A-Z])(?:(?<Complex>\\d+)\\.)?(?<Simple>\\d+)\\.(?<Channel>\\d+)\\z");

        /// <summary>
        /// ValidateProject reports validity flag 3 when this is false.
        /// </summary>
        public bool ProjectFileValid { get; set; }

        /// <summary>
        /// Returned as the message for validity flags 1 and 3.
        /// </summary>
        public string ValidateProjectMessage { get; set; }

        public string CCWSoftwareVersion
        {
            get { return ccwSoftwareVersion; }
        }

        /// <summary>
        /// Fixed OPC DA endpoint URI handed to the base library.
        /// </summary>
        protected override string GetOpcdaUri()
        {
            return "opcda:///Fenlevio.IXLCIP.Gateway.OPC.DA30.2/{A530B2A5-4B11-4ADD-A6DC-7D2C575AEB20}";
        }

        public override string MakeNameFromWiringProtocol(string wiring)
        {
            //deal with simple point wiring protocols
            Isa5DirectVariable.ValidateWiringProtocol(wiring);
            var m = NamingRegex.Match(wiring);
            if (m == null)
                throw new ArgumentException("Invalid ISaGRAF 5 wiring", "wiring");
            string strComplex = m.Groups["Complex"].Value;
            // With no Complex number the point is local IO, so the base naming applies.
            if (strComplex == string.Empty)
                return base.MakeNameFromWiringProtocol(wiring);

            //this is traffic or expansion IO.
            int nComplex = Utility.IntParse(strComplex);
            // Input points keep "I", and any other direction is written as "O".
            string strDirection = m.Groups["Direction"].Value == "I" ? "I" : "O";
            string strDataType = m.Groups["DataType"].Value;
            int nSimple = Utility.IntParse(m.Groups["Simple"].Value);
            int nChannel = Utility.IntParse(m.Groups["Channel"].Value);
            // Word data ("W") is named analog "A"; every other data type is named digital "D".
            string strType = strDataType == "W" ? "A" : "D";

            string prefix;
            // Complex 0 to 99 gets "EM", 100 to 199 gets "P" plus the offset from 100, and 200 and
            // above gets "X" plus the offset from 200, so 101 gives "P1" and 203 gives "X3".
            if (nComplex < 100)
            {
                prefix = "EM";
            }
            else if (nComplex < 200)
            {
                prefix = "P" + (nComplex - 100);
            }
            else
            {
                prefix = "X" + (nComplex - 200);
            }

            //test status and control variable.
            string pointGroup = string.Empty;
            int pointNumber = -1;
            // Only expansion slots from 1 upward (Complex 201 and above) are checked for status or
            // control channels, which fill pointGroup and pointNumber.
            if (nComplex >= 201 && ExpansionIODevice.IsExpansionStatusOrControlVariable(nComplex - 200, nChannel, ref pointGroup, ref pointNumber, strDirection))
            {
                // Status and control points are named by group and number, for example "_IO_X1_"
                // followed by the group and a two-digit number.
                return string.Format("_IO_{0}_{1}_{2,2:00}", prefix, pointGroup, pointNumber);
            }
            else
            {
                // The channel is zero-padded to two digits: "%IX101.2.5" gives "_IO_P1_DI_05" and
                // "%QW5.0.3" gives "_IO_EM_AO_03".
                return string.Format("_IO_{0}_{1}{2}_{3,2:00}", prefix, strType, strDirection, nChannel);
            }
        }

        public static Micro800CamLibrary GetMicro800Document()
        {
            Micro800CamLibrary micro800 = null;
            object solutionObject = Package.GetGlobalService(typeof(IAcfSolution));
            IAcfSolution solution= solutionObject as IAcfSolution;
            IList<IAcfProject> projects = solution.Projects;
            foreach (IAcfProject project in projects)
            {
                // Matches the exact runtime type, so a derived CAM class is not picked; the first
                // match wins and null is returned when no project matches.
                if (project.CamProject.GetType() == typeof(Micro800CamLibrary))
                {
                    IAcfCam cam = project.CamProject;
                    micro800 = cam as Micro800CamLibrary;
                    break;
                }
            }

            return micro800;
        }

        protected override void OnBeforeDebugLaunchCore()
        {
            // Goes online for debugging only when currently offline with an offline target, and
            // goes offline when already online with an online target; the other combinations leave
            // the connection unchanged.
            if (ConnectedController.Instance.IsOnline == false && ConnectedController.Instance.CurrentConfigSolutionTarget == ConfigSolutionsTarget.OffLine)
            {
                ConnectedController.Instance.GoOnline(UserAction.CommandDebug);
            }
            else if (ConnectedController.Instance.CurrentConfigSolutionTarget == ConfigSolutionsTarget.OnLine && ConnectedController.Instance.IsOnline == true)
            {
                ConnectedController.Instance.GoOffline();
            }
        }

        public bool ValidateProject(string ccwProductVersion, out string messageOnInvalid, out int validityFlag)
        {
            messageOnInvalid = null;
            // Flag values: 0 valid, 1 type-version exception, 2 unsupported or invalid device, 3
            // invalid project file.
            validityFlag = 0;
            bool valid = true;

            ccwSoftwareVersion = ccwProductVersion;

            if (this.TypeVersionException != null && this.TypeVersionException is CCWTypeVersionException)
            {
                validityFlag = 1;

                if (this.TypeVersionException is CCWTypeVersionException)
                {
                    messageOnInvalid = this.ValidateProjectMessage;
                }

                // The exception is cleared once it is reported, so the next call goes on to the
                // device and file checks.
                this.TypeVersionException = null;
                return false;
            }

            //Check if the firmware is not supported by CCW
            if (FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata.SuperTDB.Instance.ProductID == null)
            {
                valid = false;
                validityFlag = 2;
                messageOnInvalid = GeneralUtilitesRes.GeneralUtilitiesInvalidDevice;
            }
            else if (!FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata.SuperTDB.Instance.ValidateProductID(FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata.SuperTDB.Instance.ProductID.UniqueKey))
            {
                valid = false;
                validityFlag = 2;
                messageOnInvalid = GeneralUtilitesRes.GeneralUtilitiesInvalidDevice;
            }
            else if (!this.ProjectFileValid)
            {
                valid = false;
                validityFlag = 3;
                messageOnInvalid = this.ValidateProjectMessage;
            }
            // The message is consumed here, so an old message is not reported by a later call; the
            // type-version path returns before this line.
            this.ValidateProjectMessage = null;
            return valid;
        }

        /// <summary>
        /// Exceptions related to read/write type versions from/to project files.
        /// </summary>
        public Exception TypeVersionException
        {
            get
            {
                Exception result = null;
                // Exchanging into a local reads the field atomically without changing it.
                Interlocked.Exchange<Exception>(ref result, this.typeVersionException_);
                return result;
            }
            set
            {
                Interlocked.Exchange<Exception>(ref this.typeVersionException_, value);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Mirrors the constructor by unsubscribing from the same shell utility service
                // when it is present.
                var ccwShellUtility = CCWSingleton.Instance.GetServiceProvider
                                        (CCWSingleton.Provider_CCWShellUtilities) as ICCWShellUtilities;

                if (ccwShellUtility != null)
                {
                    ccwShellUtility.UnregisterFromEventListener(this);
                }
            }

            base.Dispose(disposing);
        }

        private System.Exception typeVersionException_;
        private bool _disposed;

        protected override void SaveProject(FileInfo projectFile, bool isChangeFile)
        {
            // Property-change listeners are notified before the base class writes the file.
            base.NotifyPropertyChanged("Micro800CamLibrary.SaveProject");
            base.SaveProject(projectFile, isChangeFile);
        }

        private IAcfFactory<ProjectConfiguration, BuildableProjectConfiguration> _factory;

        protected override object GetServiceCustomCore(Type serviceType)
        {
            // Only the project-configuration factory type is served here, and every other service
            // type falls through to the base lookup.
            if (serviceType == typeof(IAcfFactory<ProjectConfiguration, BuildableProjectConfiguration>))
            {
                return GetFactory();
            }

            return base.GetServiceCustomCore(serviceType);
        }

        private IAcfFactory<ProjectConfiguration, BuildableProjectConfiguration> GetFactory()
        {
            // Creates the factory on first request and returns the same cached instance after
            // that.
            return _factory ?? (_factory = new Micro800Factory());
        }

        #region Variable Marker Implementation
        public IEnumerable<string> GetReferencedVariableName()
        {
            var ccwShellUtility = CCWSingleton.Instance.GetServiceProvider
                                    (CCWSingleton.Provider_CCWShellUtilities) as ICCWShellUtilities;
            // Returns null rather than an empty sequence when the shell utility service is
            // unavailable.
            if (ccwShellUtility == null)
                return null;

            IEnumerable<IAcfVariable> vars = ccwShellUtility.SymbolTableUtils.GetSymbolTableVariable(SymbolTableClasses.Function);
            // Names are projected lazily, so the projection runs when the caller enumerates the
            // result.
            return vars.Select(variable => variable.Name);
        }


        public event VarRefChangedEventHandler VariableReferenceChanged;
        #endregion
    }
}
