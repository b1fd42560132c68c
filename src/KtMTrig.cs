/*
 * Drives trigger routing on a PXI or AXIe chassis backplane. It reads the chassis layout (bus
 * segments, slot ranges, trigger line counts) through native wrapper calls, opens a session with
 * the system trigger manager, and exposes reservations and routes per bus segment and trigger
 * line, plus slot-to-slot paths built from them. The constructors first rewrite the options and
 * record the simulation and model requests, then call the base Initialize; InitializeIO fills the
 * limits, slot table and session handle that every later method reads. In simulation, reservations
 * live only in the per-line gMySegmentPaths table, with no bus segment dimension. The slot-path
 * methods map slots to bus segments, build an ordered segment list, and search trigger lines
 * starting with the preferred one.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Globalization;
using Ivi.Driver;
using MindWorks.Nimbus;
using Keysight.CTrigUtilitiesWrapper;

namespace Keysight.KtMTrig
{
	/// <include file='../Odc/Help/odc_doc.xml' path="doc/ClassKtMTrig2/*" />
	public sealed class KtMTrig : Driver, IKtMTrig, IKtMTrigPXI9, IIviDriver, IServiceProvider, IDisposable,
		IIviDriverOperation, IIviDriverIdentity, IIviComponentIdentity, IIviDriverUtility,
		IKtMTrigSystem, IKtMTrigSystemAdministration
	{
		const int STATUS_CODE_STRING_MAP_END_SENTINEL = 0;

		#region Error Codes
		/// <summary>
		/// Driver-local status codes. The simulation helpers and the path logic return them,
		/// GetTrigDllError maps each to a fixed sentence, and LookupIviError formats that sentence
		/// into the exception text. They are negative so that 0 can mean success, as it does for
		/// every helper here.
		/// </summary>
		const int KtMTrig_ERROR_UNSUPPORTED = -2;
		const int KtMTrig_ERROR_INVALID_PARAMETER = -3;
		const int KtMTrig_ERROR_LINE_NOT_RESERVED = -4;
		const int KtMTrig_ERROR_LINE_ALREADY_RESERVED = -5;
		const int KtMTrig_ERROR_CONFLICTING_ROUTE = -6;
		const int KtMTrig_ERROR_INVALID_CLIENT = -7;
		const int KtMTrig_ERROR_DISCONNECTED = -8;
		/// <summary>
		/// The codes from -1004 down are produced by the null-buffer check in GetTrigDllError and
		/// by the slot-path, label and administration methods, not by the per-line simulation
		/// helpers.
		/// </summary>
		const int KtMTrig_ERROR_NULL_BUFFER = -1004;
		const int KtMTrig_ERROR_BUFFER_TOO_SMALL = -1005;
		const int KtMTrig_ERROR_INSUFFICIENT_TRIGGER_RESOURCES_AVAILABLE = -1006;
		const int KTMTrig_ERROR_TRIGGER_PATH_OPERATION_PARTIAL_FAILURE = -1007;
		const int KTMTrig_ERROR_TRIGGER_PATH_DOES_NOT_EXIST = -1008;
		const int KTMTRIG_ERROR_FAILED_PXI9_TRIGGER_MGR_INITIALIZATION = -1009;
		const int KTMTRIG_ERROR_CONNECTION_LOST = -1010;
		const int KTMTRIG_ERROR_NOT_THAT_MANY_SLOTS = -1011;

		/// <include file='../Odc/Help/odc_doc.xml' path="doc/Errors/Errors2/Error[@Member='ERROR_NOT_INITIALIZED']/*" />
		private const string ERROR_NOT_INITIALIZED =
			"A connection to the instrument has not been establish. {0}";
		/// <include file='../Odc/Help/odc_doc.xml' path="doc/Errors/Errors2/Error[@Member='ERROR_UNEXPECTED_RESPONSE']/*" />
		private const string ERROR_UNEXPECTED_RESPONSE = "Unexpected response from instrument.";
		/// <include file='../Odc/Help/odc_doc.xml' path="doc/Errors/Errors2/Error[@Member='ERROR_CHASSIS_API']/*" />
		private const string ERROR_CHASSIS_API = "Chassis returned error:";
		/// <include file='../Odc/Help/odc_doc.xml' path="doc/Errors/Errors2/Error[@Member='ERROR_VISA_API']/*" />
		private const string ERROR_VISA_API = "Chassis returned a VISA error";
		/// <include file='../Odc/Help/odc_doc.xml' path="doc/Errors/Errors2/Error[@Member='ERROR_INVALID_VALUE']/*" />
		private const string ERROR_INVALID_VALUE =
			"Invalid value {1} for function {2}, parameter {3}. {0}";
		/// <include file='../Odc/Help/odc_doc.xml' path="doc/Errors/Errors2/Error[@Member='ERROR_ALREADY_INITIALIZED']/*" />
		private const string ERROR_ALREADY_INITIALIZED =
			"The driver is already initialized.";
		/// <include file='../Odc/Help/odc_doc.xml' path="doc/Errors/Errors2/Error[@Member='ERROR_FUNCTION_NOT_SUPPORTED']/*" />
		private const string ERROR_FUNCTION_NOT_SUPPORTED =
			"Does not support this class-compliant feature: function {1}. {0}";
		#endregion

		#region private Members, Arrays, Class Objects
		// private Members
		internal int m_TmSession;   //  from C driver
		/// <summary>
		/// Starts true in InitializeIO and is set to false only when the chassis data reports an
		/// AXIe chassis. SetTriggerPathBetweenSlots, ClearTriggerPathBetweenSlots, ClearRoute and
		/// SetRoute refuse to run while it is false.
		/// </summary>
		internal bool gIsPxiChassis;
		/// <summary>
		/// Becomes true only after OpenChassis succeeds. Every hardware branch tests it before
		/// using m_TmSession. CloseIO clears it, and so does a failed restore of the client label.
		/// </summary>
		internal bool gIsChassisOpen;
		/// <summary>
		/// Chassis number parsed from the resource name in InitializeIO. RedefineClientLabel uses
		/// it again when it opens a replacement session under a new label.
		/// </summary>
		internal int gChassisNumber;

		// Set in Init
		// Members
		uint pPxi9Dll;
		/// <summary>
		/// Handles to native helper objects. They are created only in the hardware branch of
		/// InitializeIO and are released in CloseIO, so in simulation they keep their default value
		/// of 0.
		/// </summary>
		uint clsKtPxiCErrors;
		uint clsDiscoveredChassisDataFromIniFile;
		uint clsChassisVisaResourceUtility;
		/// <summary>
		/// Inclusive limits: bus segments start at 1 and trigger lines at 0. Every public method
		/// range-checks its arguments against them. In simulation they come from the segment
		/// maximum and the trigger line count; on hardware they come from GetTriggerSegmentFromIni.
		/// </summary>
		int maxBusSegments;
		int minBusSegments;
		int maxTriggerLine;
		int minTriggerLine;
		/// <summary>
		/// These four are read from the native layer at the very start of InitializeIO, and a -1
		/// from any of them aborts initialization. The PXI line count also sets the length of
		/// gMySegmentPaths.
		/// </summary>
		internal int PXISPEC_TRIGGER_LINE_COUNT;   //  = 0 Actual value set in InitializeIO
		/// <summary>
		/// A client label is accepted only if its length is below this value. Both the DriverSetup
		/// ClientLabel and RedefineClientLabel apply this rule.
		/// </summary>
		internal int PXISPEC_CLIENT_LABEL_MAX;     //  = 0
		internal int KTPXI_NUMBER_BUS_SEGMENTS_MAX;//  = 0
		internal int AXIESPEC_TRIGGER_LINE_COUNT;  //  = 0
		/// <summary>
		/// Label under which this driver's session owns reservations and routes. The simulated
		/// table and the native trigger manager both compare owners against it, and
		/// RedefineClientLabel replaces it.
		/// </summary>
		internal string gCurrentClientLabel = string.Empty;
		/// <summary>
		/// Raw ClientLabel value from DriverSetup, stored by ProcessCustomDriverSetupOption.
		/// InitializeIO validates it and only then copies it into gCurrentClientLabel.
		/// </summary>
		internal string sClientLabel = string.Empty;
		/// <summary>
		/// One row per bus segment, with four columns filled by GetTriggerSlotsFromIni: [0] segment
		/// number, [1] lowest slot, [2] highest slot, [3] number of connected slots. Example row:
		/// {2, 7, 12, 6} stands for segment 2, covering slots 7 to 12, with 6 slots connected.
		/// InitializeIO replaces the empty initial arrays with tables sized to maxBusSegments.
		/// </summary>
		int[][] pSlots = new int[0][];  //  slots relations between bus segments
		/// <summary>
		/// For each bus segment, the list of connected slot numbers. Its length is taken from
		/// column 3 of the matching pSlots row.
		/// </summary>
		int[][] pSlotsItem = new int[0][];  //  connected slots between bussegments

		//// Arrays
		internal SegmentState[] gMySegmentPaths;
		/// <summary>
		/// Set by ResetSimulationMode when the options contain simulate=true. It sends InitializeIO
		/// and InitializeIdentification down their simulated branches. The constructor clears it
		/// once the session's simulation flags have been set.
		/// </summary>
		internal bool simulationMode;
		/// <summary>
		/// Starts true. ValidateOptionModel sets it to false when the options carry a non-empty
		/// model. Only when it is false does InitializeIdentification compare the session model
		/// with the chassis model.
		/// </summary>
		internal bool isInstrumentModelEmpty = true;
		#endregion
		#region Public Constructors
		/// <include file='../Odc/Help/odc_doc.xml' path="doc/PublicCtors2/class[@name='KtMTrig'][@version='2.9']/*" />
		public KtMTrig(
			string resourceName,
			bool idQuery,
			bool reset) : this(resourceName, idQuery, reset, string.Empty)
		{

		}

		/// <include file='../Odc/Help/odc_doc.xml' path="doc/PublicInit3/class[@name='KtMTrig'][@version='2.9']/*" />
		public KtMTrig(
			string resourceName,
			bool idQuery,
			bool reset,
			string options)
		{
			idQuery = false;
			// ResetSimulationMode turns a simulate=true option into simulate=false and records the
			// request in simulationMode. The options handed to Initialize therefore ask for no
			// simulation, while simulationMode makes InitializeIO and InitializeIdentification
			// take their simulated branches.
			options = ResetSimulationMode(options);
			isInstrumentModelEmpty = true;

			// Must run before Initialize, because InitializeIdentification reads
			// isInstrumentModelEmpty to decide whether to check the model against the chassis.
			ValidateOptionModel(options);
			// This overload always uses AppDomain locking with an empty access key. The fixed
			// arguments after these are passed through unchanged.
			Initialize(resourceName, idQuery, reset, options, LockType.AppDomain, string.Empty, 2000, 2000, 5000);

			// Once Initialize has returned, the session's simulation flags are switched on, so the
			// public methods see SimulationEnabled and use the simulated table. simulationMode is
			// then cleared, and SimulationEnabled becomes the flag most later checks rely on.
			if (simulationMode)
			{
				this.Session.InitOptions.SimulationEnabled = true;
				this.Session.OriginalInitOptions.SimulationEnabled = true;
				simulationMode = false;
			}
		}

		/// <include file='../Odc/Help/odc_doc.xml' path="doc/PublicInit5/class[@name='KtMTrig'][@version='2.9']/*" />
		public KtMTrig(
			string resourceName,
			bool idQuery,
			bool reset,
			LockType lockType,
			string accessKey,
			string options)
		{
			// Same sequence as the four-argument constructor, except that the caller's lock type
			// and access key are passed on to Initialize.
			idQuery = false;
			options = ResetSimulationMode(options);
			isInstrumentModelEmpty = true;
			
			ValidateOptionModel(options);
			Initialize(resourceName, idQuery, reset, options, lockType, accessKey, 2000, 2000, 5000);
			if (simulationMode)
			{
				this.Session.InitOptions.SimulationEnabled = true;
				this.Session.OriginalInitOptions.SimulationEnabled = true;
				simulationMode = false;
			}
		}
		#endregion
		#region Public Cleanup Methods
		/// <summary>
		///   <para> Releases drivers resource.</para>
		/// </summary>
		/// <remarks>
		///   <para>  This function method may be called when shutting down the driver. You should release any resources allocated by the driver, including memory and procession. </para>
		/// </remarks>
		/// <include file='../Odc/Help/odc_doc.xml' path="doc/CleanupUnmanagedResources/Method[@name='CleanupUnmanagedResources']/*" />
		protected override void CleanupUnmanagedResources()
		{
		}
		#endregion

		#region Driver Overriding Methods
		/// <summary>
		///   <para>Initializes the I/O and instrument driver.</para>
		/// </summary>
		/// <remarks>
		///   <para> This method initializes the I/O and instrument driver during the Initialize operation. An error here prevents the driver from being initialized.</para>
		/// </remarks>
		/// <include file='../Odc/Help/odc_doc.xml' path="doc/InitializeIO/Method[@name='InitializeIO']/*" />
		protected override void InitializeIO()
		{
			// These four values are read before anything else, even in simulation, because they
			// size gMySegmentPaths and supply the simulated segment and line limits. The native
			// calls signal failure with -1.
			PXISPEC_TRIGGER_LINE_COUNT = FuncWrapper.DiscoveredChassisDataFromIniFile_GetTriggerLineCount();
			PXISPEC_CLIENT_LABEL_MAX = FuncWrapper.DiscoveredChassisDataFromIniFile_GetClientLabelMaxSize();
			KTPXI_NUMBER_BUS_SEGMENTS_MAX = FuncWrapper.DiscoveredChassisDataFromIniFile_GetNumberBusSegmentsMax();
			AXIESPEC_TRIGGER_LINE_COUNT = FuncWrapper.DiscoveredChassisDataFromIniFile_GetAXIeTriggerLine();

			if (PXISPEC_TRIGGER_LINE_COUNT == -1 || PXISPEC_CLIENT_LABEL_MAX == -1 ||
				KTPXI_NUMBER_BUS_SEGMENTS_MAX == -1 || AXIESPEC_TRIGGER_LINE_COUNT == -1)
			{
				throw new KtMTrigException(string.Format(CultureInfo.CurrentCulture, ERROR_NOT_INITIALIZED, "InitializeIO: Failed to instantiate DiscoveredChassisDataFromIniFile."));
			}

			// One simulated reservation entry per trigger line, indexed by line number. Bus
			// segments are not tracked separately in simulation.
			gMySegmentPaths = new SegmentState[PXISPEC_TRIGGER_LINE_COUNT];


			// Refuses to run over an already open session. gIsChassisOpen is set only at the end
			// of the hardware branch and cleared by CloseIO.
			if (this.gIsChassisOpen)
			{
				throw new KtMTrigException(ERROR_ALREADY_INITIALIZED);
			}

			string strIviProcedureName = "Initialize or InitWithOptions";
			// Process clientLabel
			if (this.sClientLabel == string.Empty)
			{
				// Without a ClientLabel in DriverSetup, the session is opened under a fixed
				// default label.
				gCurrentClientLabel = "KtIviTriggerDriver_DefaultClient";
			}
			else
			{
				// The length must be strictly below the maximum. Example: if the maximum were 10,
				// a 10-character label would fail here and a 9-character one would pass.
				if (this.sClientLabel.Length >=
						this.PXISPEC_CLIENT_LABEL_MAX)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "Length is > 255 characters.",
							this.sClientLabel, strIviProcedureName, "DriverSetup: ClientLabel"));
				}
				// Commas and equals signs are the separators that the option parsing in this class
				// splits on, so a label may not contain them.
				if (this.sClientLabel.Contains(",") || this.sClientLabel.Contains("="))
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, 
							"ClientLabel cannot contain ',' or '=' .", this.sClientLabel, strIviProcedureName, "DriverSetup: ClientLabel"));
				}
				this.gCurrentClientLabel = this.sClientLabel;
			}

			// PXI is assumed until the hardware branch reads the chassis type, so simulation
			// always behaves as a PXI chassis.
			gIsPxiChassis = true;

			if (this.simulationMode)
			{
				this.minBusSegments = 1;
				this.maxBusSegments = this.KTPXI_NUMBER_BUS_SEGMENTS_MAX;
				this.minTriggerLine = 0;
				this.maxTriggerLine = this.PXISPEC_TRIGGER_LINE_COUNT - 1;
			}
			else
			{
				string sInString;

				// The resource descriptor must name a backplane resource, because the chassis
				// number is parsed from it below.
				sInString = this.Session.ResourceDescriptor;

				// Check for empty resource name
				if(sInString == string.Empty)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "ResourceDescriptor is empty",
						sInString, strIviProcedureName, "DriverSetup: ResourceName"));
				}
				int nResult = 0;

				///////////////////////////////////////////////////
				// Instantiate the ChassisVisaResourceUtility class
				///////////////////////////////////////////////////
				nResult = FuncWrapper.ChassisVisaResourceUtility_Init(out clsChassisVisaResourceUtility);
				// The VISA resource utility must exist before the chassis number can be extracted
				// from the resource name.
				if (nResult != 0)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_NOT_INITIALIZED,
						"InitializeIO: Failed to instantiate ChassisVisaResourceUtility."));
				}

				////////////////////////////
				// Get Chassis number from
				// VISA resource name
				////////////////////////////

				// Note: For Init() to work the resource string MUST start as follows
				// PXI?::BACKPLANE::INSTR where ? is replaced with the chassis number
				// not the subsystem number.  For InitWithOptions() you can use any number.
				short pChassisNumber = 0;
				// Status 0 yields the chassis number. Status 1 is reported as a failure of the
				// utility. Any other status means the resource name is not a backplane address.
				nResult = FuncWrapper.ChassisVisaResourceUtility_ExtractChassisNumberFromVisaBackplaneRsrc(clsChassisVisaResourceUtility, sInString, ref pChassisNumber);
				if (nResult == 0)
				{
					this.gChassisNumber = pChassisNumber;
				}
				else if (nResult == 1)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_NOT_INITIALIZED,
						"InitializeIO: Failed to instantiate ChassisVisaResourceUtility."));
				}
				else
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE,
						"Expected a BACKPLANE Address", "",
						strIviProcedureName, "BACKPLANE"));
				}

				////////////////////////////////////////////////////
				// Instantiate DiscoveredChassisDataFromIniFile class
				////////////////////////////////////////////////////
				nResult = FuncWrapper.DiscoveredChassisDataFromIniFile_Init(
					pChassisNumber, out clsDiscoveredChassisDataFromIniFile);
				// The per-chassis data object must exist before the chassis type, segment limits,
				// slot table and trigger manager path can be read from it.
				if (nResult != 0)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_NOT_INITIALIZED,
					"InitializeIO: Failed to instantiate DiscoveredChassisDataFromIniFile."));
				}

				// Get Chassis type
				FuncWrapper.ChassisType pChassisType = (FuncWrapper.ChassisType)(FuncWrapper.DiscoveredChassisDataFromIniFile_GetChassisType(clsDiscoveredChassisDataFromIniFile));
				// eErrorType selects the error table for KtPxiCErrors: 0 for PXI, 1 for AXIe. Any
				// other chassis type aborts initialization.
				int eErrorType = -1;
				switch (pChassisType)
				{
					case FuncWrapper.ChassisType.KT_PXI_CHASSIS: eErrorType = 0; break;
					case FuncWrapper.ChassisType.KT_AXIE_CHASSIS:
						// this backplane is for AXIe chassis
						this.gIsPxiChassis = false;
						eErrorType = 1;
						break;
					default: throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_NOT_INITIALIZED,
							"InitializeIO: Unknown chassis type return from DiscoveredChassisDataFromIniFile function on KtPxiCTrigUtilities class."));
				}

				//////////////////////////////////////
				// Instantiate the KtPxiCErrors class
				//////////////////////////////////////
				try
				{
					// LookupInstrumentError passes this handle to MapStatusCodeToString to turn
					// native status codes into text. The catch turns any exception from the
					// wrapper into a driver exception.
					FuncWrapper.KtPxiCErrors(eErrorType, out clsKtPxiCErrors);
				}
				catch
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_NOT_INITIALIZED,
					"InitializeIO: Failed to instantiate KtPxiCErrors"));
				}

				// -1 marks values that have not been read yet. They are copied into the fields
				// only after GetTriggerSegmentFromIni returns 0.
				int iMinBusSegment = -1; int iMaxBusSegment = -1;
				int iMinTriggerLine = -1; int iMaxTriggerLine = -1;
				/////////////////////////////////////////////////
				// Call function to get trigger segment
				// information from pxisys.ini
				/////////////////////////////////////////////////
				nResult = GetTriggerSegmentFromIni(ref iMinBusSegment,
					ref iMaxBusSegment, ref iMinTriggerLine, ref iMaxTriggerLine);
				if (nResult != 0)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_NOT_INITIALIZED,
						"InitializeIO: Failed to get Bus Segment and Trigger Line from pxiesys.ini"));
				}
				this.minBusSegments = iMinBusSegment; this.maxBusSegments = iMaxBusSegment;
				this.minTriggerLine = iMinTriggerLine; this.maxTriggerLine = iMaxTriggerLine;

				// Initialize Trigger Slots
				this.pSlots = new int[this.maxBusSegments][];
				// Both tables get one row per bus segment. GetTriggerSlotsFromIni creates the rows
				// and relies on maxBusSegments having been set just above.
				this.pSlotsItem = new int[this.maxBusSegments][];

				// Process Trigger Slots from pxisys.ini file
				nResult = this.GetTriggerSlotsFromIni();
				if (nResult != 0)
				{
					throw new KtMTrigException(this.LookupInstrumentError(nResult, strIviProcedureName, false));
				}

				// Find Trigger Manager DLL (i.e. pxi9sys.dll) pathname and load it
				string sTrigMgrDllPathname = string.Empty;

				// The trigger manager library path also comes from the chassis data. A null path
				// makes the helper return 1, which is then formatted by LookupInstrumentError.
				nResult = this.GetTriggerManagerDllPath(ref sTrigMgrDllPathname);
				if (nResult != 0)
				{
					throw new KtMTrigException(this.LookupInstrumentError(nResult, strIviProcedureName, false));
				}

				////////////////////////////////////////////////
				// Instantiate Wrapper class and load pxi9sys.dll
				////////////////////////////////////////////////
				nResult = FuncWrapper.Pxi9Wrapper_Init(sTrigMgrDllPathname, out pPxi9Dll);
				if (nResult != 0)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_NOT_INITIALIZED,
						"InitializeIO: Failed to instantiate Pxi9Dll wrapper."));
				}

				// A negative count is treated as a load failure. Zero or a positive count lets
				// initialization continue.
				int iNumMissingFunctions = FuncWrapper.Pxi9Wrapper_MissingFnCount(pPxi9Dll);
				if (iNumMissingFunctions < 0)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_NOT_INITIALIZED,
						"Some Pxi9Dll functions could not be loaded."));
				}
				// Cleared before OpenChassis so that a failed open leaves the driver marked
				// closed, and CloseIO then skips CloseChassis.
				gIsChassisOpen = false;
				/////////////////////////////
				// Open the chassis with
				// the system trigger manager
				/////////////////////////////
				nResult = FuncWrapper.Pxi9Wrapper_OpenChassis(
							pPxi9Dll, gChassisNumber, this.gCurrentClientLabel, ref m_TmSession);
				if (nResult != 0)
				{
					throw new KtMTrigException(this.LookupInstrumentError(nResult, strIviProcedureName, false));
				}
				// From here on the hardware methods accept calls. m_TmSession holds the trigger
				// manager session that every Pxi9Wrapper call uses.
				gIsChassisOpen = true;
			}
		}

		/// <include file='../Odc/Help/odc_doc.xml' path="doc/CloseIO/Method[@name='CloseIO']/*" />
		override internal void CloseIO()
		{
			// Native objects exist only when InitializeIO ran its hardware branch, so the whole
			// teardown is skipped when the session is in simulation.
			if(!this.Session.InitOptions.SimulationEnabled)
			{
				// close down driver

				if (gIsChassisOpen)
				{
					try
					{
						// The session is closed before the wrapper object that owns it is released
						// below. Any exception is rethrown as a driver exception with the same
						// message, and the rest of the cleanup does not run.
						FuncWrapper.Pxi9Wrapper_CloseChassis(pPxi9Dll,m_TmSession);

						gIsChassisOpen = false;
					}
					catch (Exception e)
					{
						throw new KtMTrigException(e.Message);
					}
				}

				FuncWrapper.DiscoveredChassisDataFromIniFile_Cleanup(clsDiscoveredChassisDataFromIniFile);

				FuncWrapper.Pxi9Wrapper_Cleanup(pPxi9Dll);

				FuncWrapper.KtPxiCErrors_Close(clsKtPxiCErrors);

				FuncWrapper.ChassisVisaResourceUtility_Cleanup(clsChassisVisaResourceUtility);

				// The slot tables are discarded together with the native objects they were read
				// from.
				pSlots = null;
				pSlotsItem = null;
			}
		}

		/// <include file='../Odc/Help/odc_doc.xml' path="doc/ClearIO/Method[@name='ClearIO']/*" />
		protected override void ClearIO()
		{

		}

		/// <include file='../Odc/Help/odc_doc.xml' path="doc/InitializeIdentification/Method[@name='InitializeIdentification']/*" />
		protected override void InitializeIdentification()
		{
			int result = 0;
			string intentionArg="InitializeIdentification";
			// Simulated identity uses fixed strings. The firmware revision is built from the
			// driver's own Identity revision.
			if (this.simulationMode)
			{
				this.Session.InstrumentManufacturer = "Keysight Technologies";
				// The default model is set only when the session has no model or no DriverSetup
				// string, so a model named in the options is kept.
				if (this.Session.InstrumentModel == string.Empty || this.Session.DriverSetupString == string.Empty)
					this.Session.InstrumentModel = "M9019A";

				this.Session.InstrumentSerialNumber = "TW3456789";
				this.Session.InstrumentFirmwareRevision = "Sim" + this.Identity.Revision;
			}
			else
			{
				string chassisVisaResourceManufacturer = string.Empty;
				string chassisVisaResourceModel = string.Empty;
				string chassisVisaResourceSerialNumber = string.Empty;
				string chassisVisaResourceFirmwareRevision = string.Empty; 

				// Fills the four strings from the chassis data. A non-zero status leads to the
				// exception in the else branch.
				result = GetSystemIdentification(ref chassisVisaResourceManufacturer, ref chassisVisaResourceModel, ref chassisVisaResourceSerialNumber, ref chassisVisaResourceFirmwareRevision);

				if (result == 0)
				{

					string initModel = string.Empty;
					// The session model counts as user input only when ValidateOptionModel found a
					// non-empty model in the options. Otherwise initModel stays empty and the
					// chassis model is used instead.
					if(!this.isInstrumentModelEmpty)
					{
						initModel = this.Session.InstrumentModel;
					}

					// Example: options giving Model=X on a chassis that reports Y throw with the
					// text "Y != X". With no model option, the chassis model is stored as is.
					if (this.Session.InitOptions.SimulationEnabled == false && initModel != string.Empty)
					{
						if (initModel != chassisVisaResourceModel)
						{
							string driverSetupInfo = "DriverSetup = Model = " + initModel;
							string mismatchMessage = chassisVisaResourceModel + " != " + initModel;
							throw new KtMTrigException(
								string.Format(CultureInfo.InvariantCulture, ERROR_INVALID_VALUE, "",
								mismatchMessage, intentionArg, driverSetupInfo));
						}
					}
					else if (initModel == string.Empty)
					{
						initModel = chassisVisaResourceModel;

					}
					this.Session.InstrumentManufacturer = chassisVisaResourceManufacturer;
					this.Session.InstrumentModel = initModel;
					this.Session.InstrumentSerialNumber = chassisVisaResourceSerialNumber;
					this.Session.InstrumentFirmwareRevision = chassisVisaResourceFirmwareRevision;
				}
				else
				{
					throw new KtMTrigException(this.LookupInstrumentError(result, intentionArg, false));
				}
			}
		}
		/// <include file='../Odc/Help/odc_doc.xml' path="doc/PollInstrumentErrors/Method[@name='PollInstrumentErrors']/*" />
		protected override void PollInstrumentErrors()
		{

		}
		/// <include file='../Odc/Help/odc_doc.xml' path="doc/ProcessCustomDriverSetupOption2/Method[@name='ProcessCustomDriverSetupOption'][@version='2.9']/*" />
		override internal void ProcessCustomDriverSetupOption(string name, string value)
		{
			// Only ClientLabel is acted on here, and other DriverSetup names are ignored. The
			// value is stored raw and validated later in InitializeIO.
			switch (name)
			{
				case "ClientLabel":
					this.sClientLabel = value;

					break;
			}
		}
		#endregion

		#region Custom utility functions
		#region LookupInstrumentError
		/// <include file='../Odc/Help/odc_doc.xml' path="doc/LookupInstrumentError/Method[@name='LookupInstrumentError']/*" />
		internal string LookupInstrumentError(int errorCode, string strIviApi,
			bool isInitializing)
		{
			string errorMessage = string.Empty;

			//if Simulation is on return No Error String
			if (this.Session.InitOptions.SimulationEnabled)
			{
				// In simulation no native error table exists, so every code maps to an empty
				// message.
				return string.Empty;
			}

			if (errorCode == 0)
			{
				//if No Error return empty string
				return string.Empty;
			}

			// The code is shown as eight hex digits. Example: -6 becomes FFFFFFFA.
			string errorString = errorCode.ToString("X8");

			FuncWrapper.StatusCodeType pType;
			string pVal = string.Empty;
			// MapStatusCodeToString classifies the code by its origin and also fills pVal with its
			// text. The classification decides which message layout below is used.
			pType = (FuncWrapper.StatusCodeType)(FuncWrapper.MapStatusCodeToString(this.clsKtPxiCErrors, errorCode, ref pVal));
			switch (pType)
			{
				case FuncWrapper.StatusCodeType.PXIC_STATUS_FROM_CHASSIS:
					// For chassis and VISA codes, only negative values produce a message; zero or
					// positive values return an empty string.
					if (errorCode < 0)
					{
						errorMessage = string.Format(CultureInfo.CurrentCulture, "{0} {1} ({2}): method {3}", ERROR_CHASSIS_API, pVal, errorString, strIviApi);
					}
					else
					{
						errorMessage = string.Empty;//errorCode is negative else no error
					}
					break;
				case FuncWrapper.StatusCodeType.PXIC_STATUS_FROM_VISA:
					if (errorCode < 0)
					{
						errorMessage = string.Format(CultureInfo.CurrentCulture, "{0}  {1} ({2}): method {3}", ERROR_VISA_API, pVal, errorString, strIviApi);
					}
					else
					{
						errorMessage = string.Empty;//errorCode is negative else no error
					}
					break;
				// Codes that are not classified always produce a message, whatever their sign.
				case FuncWrapper.StatusCodeType.PXIC_STATUS_UNKNOWN_STATUS:
				default:
					errorMessage = string.Format(CultureInfo.CurrentCulture, "{0} Unknown status code {1} in {2}",
						ERROR_UNEXPECTED_RESPONSE, errorString, strIviApi);
					break;
			}
			return errorMessage;
		}
		#endregion

		//---------------------------------------------------------
		// ResetVars()
		//---------------------------------------------------------
		/// <include file='../Odc/Help/odc_doc.xml' path="doc/ResetVars/Method[@name='ResetVars']/*" />
		internal void ResetVars()
		{
		}

		#region simulation
		//---------------------------------------------------------
		// GetSimArrayDouble
		//---------------------------------------------------------
		/// <include file='../Odc/Help/odc_doc.xml' path="doc/GetSimArrayDouble/Method[@name='GetSimArrayDouble']/*" />
		internal double[] GetSimArrayDouble(int elements)
		{
			// Returns an array of the requested length with every element set to 0.0.
			double[] a = new double[elements];

			for (int i = 0; i < elements; i++)
				a[i] = 0.0;

			return a;
		}

		//---------------------------------------------------------
		// GetSimWaveformDouble
		//---------------------------------------------------------
		/// <include file='../Odc/Help/odc_doc.xml' path="doc/GetSimWaveformDouble/Method[@name='GetSimWaveformDouble']/*" />
		internal IWaveform<double> GetSimWaveformDouble(int points)
		{
			// we hardcode the SampleInterval property rather
			// than getting it from the (non-existant) instrument
			IWaveform<double> waveform = new Waveform<double>(PrecisionTimeSpan.FromMilliseconds(10));

			// The waveform gets a fixed 10 ms sample interval. Only the number of samples follows
			// the argument, and every sample is zero.
			double[] a = new double[points];

			for (int i = 0; i < points; i++)
				a[i] = 0.0;

			waveform.PutElements(a);

			return waveform;
		}
		#endregion simulation
		#endregion

		#region CUSTOM PORT GENERATION
		/// <summary>
		/// Simulated reservation of one trigger line for the current client. Returns 0 and records
		/// the owner when the line is free, LINE_ALREADY_RESERVED when this client already holds
		/// it, and INVALID_CLIENT when another label holds it. The index is not range-checked here;
		/// every caller checks it against the trigger line limits first.
		/// </summary>
		internal int ReserveTriggerLine(int line)
		{
			int iErrorCode = 0;

			if (!this.gMySegmentPaths[line].reserved)
			{
				this.gMySegmentPaths[line].reserved = true;
				this.gMySegmentPaths[line].clientLabel = this.gCurrentClientLabel;
			}
			else if (this.gMySegmentPaths[line].clientLabel == this.gCurrentClientLabel)
			{
				iErrorCode = KtMTrig_ERROR_LINE_ALREADY_RESERVED;
			}
			else
			{
				iErrorCode = KtMTrig_ERROR_INVALID_CLIENT;
			}

			return iErrorCode;
		}

		/// <summary>
		/// Inverse of ReserveTriggerLine: frees the line only for its owner. Returns INVALID_CLIENT
		/// for a line held by another label and LINE_NOT_RESERVED for a free line. The index is not
		/// checked here either.
		/// </summary>
		internal int ClearTriggerLine(int line)
		{
			int iErrorCode = 0;

			if (this.gMySegmentPaths[line].reserved)
			{
				if (this.gMySegmentPaths[line].clientLabel == this.gCurrentClientLabel)
				{
					this.gMySegmentPaths[line].reserved = false;
					this.gMySegmentPaths[line].clientLabel = string.Empty;
				}
				else
				{
					iErrorCode = KtMTrig_ERROR_INVALID_CLIENT;
				}
			}
			else
			{
				iErrorCode = KtMTrig_ERROR_LINE_NOT_RESERVED;
			}
			return iErrorCode;
		}

		/// <summary>
		/// Frees every simulated line, whoever owns it.
		/// </summary>
		internal void KtMTrig_resetSimulationParameters()
		{
			int lineNumber;

			for (lineNumber = 0; lineNumber < this.PXISPEC_TRIGGER_LINE_COUNT; lineNumber++)
			{
				this.gMySegmentPaths[lineNumber].reserved = false;
				this.gMySegmentPaths[lineNumber].clientLabel = "";
			}
		}

		/// <summary>
		/// Frees only the lines owned by the current client label. Reset uses this in simulation,
		/// so other labels' simulated reservations survive a reset.
		/// </summary>
		internal void KtMTrig_resetClientSimulationParameters()
		{
			int lineNumber;
			for (lineNumber = 0; lineNumber < this.PXISPEC_TRIGGER_LINE_COUNT; lineNumber++)
			{
				if (this.gMySegmentPaths[lineNumber].reserved &&
						this.gCurrentClientLabel == this.gMySegmentPaths[lineNumber].clientLabel)
				{
					this.gMySegmentPaths[lineNumber].reserved = false;
					this.gMySegmentPaths[lineNumber].clientLabel = string.Empty;
				}
			}
		}

		/// <summary>
		/// Produces the bus segment and trigger line limits for the chassis. Segments start at 1
		/// and lines at 0. The maximum segment is the segment count read from the chassis data, and
		/// the maximum line depends on the chassis type. Returns -1 for an unknown type.
		/// </summary>
		internal int GetTriggerSegmentFromIni(ref int MinBusSegment,
				ref int MaxBusSegment, ref int MinTriggerLine,
				ref int MaxTriggerLine)
		{
			int nResult = 0;

			/////////////////////////////////////////////////
			// Set parameters to defaults, before we overwrite
			// them with by reading pxisys.ini file.
			/////////////////////////////////////////////////
			MinBusSegment = 1;  // Minimum trigger segment
			MaxBusSegment = KTPXI_NUMBER_BUS_SEGMENTS_MAX;   // Maximum trigger segment
			MinTriggerLine = 0;
			MaxTriggerLine = PXISPEC_TRIGGER_LINE_COUNT - 1; // Count begins at 0, so subtract 1.

			/////////////////////////////////////////////////
			// Get the number of trigger segments supported 
			// in the backplane indicated on pxisys.ini
			/////////////////////////////////////////////////
			MaxBusSegment = FuncWrapper.DiscoveredChassisDataFromIniFile_GetNumberOfTrigSegments(clsDiscoveredChassisDataFromIniFile);
			/////////////////////////////////////////////////
			// Get ChassisType indicated on pxisys.ini
			/////////////////////////////////////////////////
			FuncWrapper.ChassisType pChassisType = (FuncWrapper.ChassisType)(FuncWrapper.DiscoveredChassisDataFromIniFile_GetChassisType(clsDiscoveredChassisDataFromIniFile));
			switch (pChassisType)
			{
				case FuncWrapper.ChassisType.KT_PXI_CHASSIS:

					MaxTriggerLine = PXISPEC_TRIGGER_LINE_COUNT - 1; // Count begins at 0, so subtract 1.
					break;
				case FuncWrapper.ChassisType.KT_AXIE_CHASSIS:

					MaxTriggerLine = AXIESPEC_TRIGGER_LINE_COUNT - 1;  // Count begins at 0, so subtract 1.
					break;

				default:

					// An unknown chassis type still fills the outputs, but the -1 result makes
					// InitializeIO throw before they are stored in the fields.
					MaxTriggerLine = 1;
					nResult = -1;
					break;
			}

			return nResult;
		}

		/// <summary>
		/// Builds pSlots and pSlotsItem for every bus segment from the chassis data. The four
		/// columns of pSlots[i] are filled in order: segment number from the list, lowest slot,
		/// highest slot, number of connected slots. Any non-zero status stops the scan, sets pSlots
		/// to null and is returned. Both tables must already be sized to maxBusSegments.
		/// </summary>
		internal int GetTriggerSlotsFromIni()
		{
			int nResult = 0;
			int[] pSegmentsList = new int[] { };
			int pSlotNumber = -1, pSlotNumberConnected = -1;

			nResult = FuncWrapper.DiscoveredChassisDataFromIniFile_GetTrigSegmentsList(clsDiscoveredChassisDataFromIniFile, out pSegmentsList);
			if (nResult == 0)
			{
				for (int i = 0; i < this.maxBusSegments; i++)
				{
					pSlotNumber = -1;
					this.pSlots[i] = new int[4];
					for (int j = 0; j < 4; j++)
					{
						switch (j)
						{
							case 0:
								// The segment list is read by position, so it must hold at least
								// maxBusSegments entries.
								pSlotNumber = pSegmentsList[i];
								break;
							case 1:
								nResult = FuncWrapper.DiscoveredChassisDataFromIniFile_GetMinSlotNumber(clsDiscoveredChassisDataFromIniFile,
									pSegmentsList[i], out pSlotNumber);
								break;
							case 2:
								nResult = FuncWrapper.DiscoveredChassisDataFromIniFile_GetMaxSlotNumber(clsDiscoveredChassisDataFromIniFile,
									pSegmentsList[i], out pSlotNumber);
								break;
							case 3:
								nResult = FuncWrapper.DiscoveredChassisDataFromIniFile_GetNumberOfSlotsConnectedToTrigBus(clsDiscoveredChassisDataFromIniFile,
									pSegmentsList[i], out pSlotNumberConnected);
								pSlotNumber = pSlotNumberConnected;
								break;
						}
						// A failed read leaves the rest of this row at 0 and skips the
						// connected-slots step for this segment.
						if (nResult != 0)
						{
							break;
						}
						else
						{
							// Assign trigger slot = processed trigger segment
							this.pSlots[i][j] = pSlotNumber;
						}
					}

					// The connected-slots row is sized from column 3, which was read in the last
					// pass of the loop above. The list returned by the native call must hold at
					// least that many entries.
					if (nResult == 0)
					{
						// Initialize Trigger Connected Slots
						this.pSlotsItem[i] = new int[pSlotNumberConnected];
						int[] pSlotsList = new int[] { };
						nResult = FuncWrapper.DiscoveredChassisDataFromIniFile_GetSlotsConnected(clsDiscoveredChassisDataFromIniFile,
								pSegmentsList[i], out pSlotsList);

						if (nResult == 0)
						{
							for (int j = 0; j < pSlotNumberConnected; j++)
							{
								// Assign trigger connected slot:
								this.pSlotsItem[i][j] = pSlotsList[j];

							}
						}
					}

					// On failure pSlots is dropped, while pSlotsItem keeps whatever rows were
					// already built.
					if (nResult != 0)
					{
						this.pSlots = null;
						break;
					}
				}
			}

			return nResult;

		}

		/// <summary>
		/// Returns 0 and sets the path on success. A null path from the native call becomes status
		/// 1, and the ref argument keeps its incoming value.
		/// </summary>
		internal int GetTriggerManagerDllPath(ref string triggerManagerDll)
		{
			int nResult = 0;
			string pTrigMgrDllPath;
			nResult = FuncWrapper.DiscoveredChassisDataFromIniFile_GetTrigMgrDllPathName(clsDiscoveredChassisDataFromIniFile, out pTrigMgrDllPath);

			if (nResult == 0)
			{
				if (pTrigMgrDllPath == null)
				{
					nResult = 1;
				}
				else
				{
					triggerManagerDll = pTrigMgrDllPath;
				}
			}
			return nResult;
		}

		/// <summary>
		/// Reads vendor, model and serial number from the chassis data and returns the first
		/// non-zero status. On failure the method returns before the outputs are assigned, so the
		/// caller's values stay as passed in. The revision is always the fixed string below.
		/// </summary>
		internal int GetSystemIdentification(ref string strVendor, ref string strModel,
			ref string strSerialNum, ref string strRevisionNum)
		{
			int nResult = 0;
			string sInVendor = string.Empty;
			string sInModel = string.Empty;
			string sInSerialNum = string.Empty;
			nResult = FuncWrapper.DiscoveredChassisDataFromIniFile_GetVendorName(this.clsDiscoveredChassisDataFromIniFile, out sInVendor);
			if (nResult != 0)
			{
				sInVendor = "Keysight Technologies";
				return nResult;
			}
			// In simulation the model is fixed, and the chassis model is not read.
			if (this.Session.InitOptions.SimulationEnabled == true)
			{
				sInModel = "M9019A";
			}
			else
			{
				nResult = FuncWrapper.DiscoveredChassisDataFromIniFile_GetModelName(this.clsDiscoveredChassisDataFromIniFile, out sInModel);
				if (nResult != 0)
				{
					sInModel = "M9019A";
					return nResult;
				}

			}

			nResult = FuncWrapper.DiscoveredChassisDataFromIniFile_GetSerialNumber(this.clsDiscoveredChassisDataFromIniFile, out sInSerialNum);
			if (nResult != 0)
			{
				sInSerialNum = "TW12345678";
				return nResult;
			}

			strVendor = sInVendor;
			strModel = sInModel;
			strSerialNum = sInSerialNum;
			strRevisionNum = "A.99.99";// hardcoded version number
			return nResult;
		}

		/// <summary>
		/// Formats a driver-local status as a chassis error message. Code 0 gives an empty string.
		/// Otherwise the message combines the text from GetTrigDllError, the hex code and the
		/// method name. Example: -5 in SetReservation gives "Chassis returned error: An attempt was
		/// made to reserve a line already reserved by this client. (FFFFFFFB): method
		/// SetReservation".
		/// </summary>
		internal string LookupIviError(int errorCode, string name)
		{
			string sErrMsg = string.Empty;

			if (errorCode == 0) return sErrMsg;

			// translate extern error
			int errStatus;
			string buffParam = string.Empty;

			string pStatString = string.Empty;
			// buffParam starts non-null, so GetTrigDllError fills it and returns 0 here.
			errStatus = this.GetTrigDllError(errorCode, ref buffParam);
			if (errStatus != 0)
			{
				pStatString = string.Concat("Unexpected error returned from getTrigDllError: ", errStatus);
			}
			else
			{
				pStatString = buffParam;
			}

			string errorString = errorCode.ToString("X8");
			sErrMsg = string.Format(CultureInfo.CurrentCulture, "{0} {1} ({2}): method {3}", ERROR_CHASSIS_API, pStatString, errorString, name);

			return sErrMsg;
		}

		/// <summary>
		/// Maps each driver-local code to a fixed sentence. Unknown codes get a generic text with
		/// the decimal and hex forms of the code. Returns NULL_BUFFER only when the buffer argument
		/// is null, and 0 otherwise.
		/// </summary>
		internal int GetTrigDllError(int errorCode, ref string buff)
		{
			if (buff == null) return KtMTrig_ERROR_NULL_BUFFER;
			switch (errorCode)
			{
				case KtMTrig_ERROR_UNSUPPORTED:
					buff = "The hardware does not support the requested operation.";
					break;

				case KtMTrig_ERROR_INVALID_PARAMETER:
					buff = "An input parameter was invalid.";
					break;

				case KtMTrig_ERROR_LINE_NOT_RESERVED:
					buff =
						"An attempt was made to route to a line the " +
						"calling client has not reserved; or an " +
						"attempt was made to unreserve a line that " +
						"was not reserved";
					break;

				case KtMTrig_ERROR_LINE_ALREADY_RESERVED:
					buff =
						"An attempt was made to reserve a line " +
						"already reserved by this client.";
					break;

				case KtMTrig_ERROR_CONFLICTING_ROUTE:
					buff =
						"An attempt was made to route to a line that " +
						"is already the destination of another route by this " +
						"client, or to unreserve a line that is the destination of a route " +
						"by this client.";
					break;

				case KtMTrig_ERROR_INVALID_CLIENT:
					buff =
						"A route or reservation was attempted that " +
						"would require another client's route or " +
						"reservation to be changed.";
					break;

				case KtMTrig_ERROR_DISCONNECTED:
					buff = "The client attempted to use a session for which " +
						"the chassis is disconnected.";
					break;

				case KtMTrig_ERROR_INSUFFICIENT_TRIGGER_RESOURCES_AVAILABLE:
					buff = "Insufficient trigger resources available for user selection.";
					break;
				case KTMTrig_ERROR_TRIGGER_PATH_OPERATION_PARTIAL_FAILURE:
					buff = "A Set or Clear of a trigger path operation only partially succeeded.";
					break;

				case KTMTrig_ERROR_TRIGGER_PATH_DOES_NOT_EXIST:
					buff = "The specified trigger path was not found on specified trigger line. " +
						"Either routing is different or not all segments reserved by " +
						"this client.";
					break;
				case KTMTRIG_ERROR_FAILED_PXI9_TRIGGER_MGR_INITIALIZATION:
					buff = "Failed to re-initialize PXI9 Trigger Manager with redefine " +
						"client label.";
					break;
				case KTMTRIG_ERROR_CONNECTION_LOST:
					buff = "Lost original session connection.";
					break;
				case KTMTRIG_ERROR_NOT_THAT_MANY_SLOTS:
					buff = "An input slot number is beyond " +
						"the maximum slot of chassis.";
					break;
				// Code 0 has its own text, but LookupIviError returns before asking for it.
				case 0:
					buff = "KtMTrig_ :  <No status description available.>";
					break;
				default:
					buff = string.Format(CultureInfo.CurrentCulture,
							"StatusCode[{0} ({1})] has no string association.",
							errorCode, errorCode.ToString("X8"));
					break;
			}
			return 0;

		}

		/// <summary>
		/// Finds the bus segment whose slot range, pSlots[i][1] to pSlots[i][2], contains the
		/// source slot, and writes its segment number. If the match is the last row, sortASC
		/// becomes false, so the destinations are walked from the top segment downward. Returns
		/// false when no row contains the slot. Example: rows covering 1-6, 7-12 and 13-18 for
		/// segments 1, 2 and 3, with slot 14, give segment 3 and a descending sort.
		/// </summary>
		internal bool ValidateSrcBusSegmentFromSlot(int SourceSlot,
			ref bool sortASC, ref int pSourceBusSegment)
		{
			bool boolFound = false;
			int i = 0;

			for (i = 0; i < this.maxBusSegments; i++)
			{
				if (SourceSlot >= this.pSlots[i][1] && SourceSlot <= this.pSlots[i][2])
				{
					boolFound = true;
					// bus segment as source slot
					pSourceBusSegment = this.pSlots[i][0];

					// bus segment is decending
					if (i == this.maxBusSegments - 1)
					{
						sortASC = false;
					}

					break;
				}
				else
				{
					if (boolFound) break;
				}
			}

			if (boolFound)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Maps each destination slot, already sorted in walk order, to its segment. It also counts
		/// how many segments the path covers and notes whether any destination shares the source
		/// segment. Returns -1 when every slot maps, otherwise the index of the first slot that has
		/// no segment.
		/// </summary>
		internal int ValidateDestBusSegmentFromSlot(int[] arrDestinationSlots,
			int pSourceBusSegment, int pDestinationSlotsSize,
			ref int[] pDestinationBusSegment, ref bool isSourceSlotsExist,
			ref int maxBusSegmentCount)
		{
			int nResult = -1;
			bool boolFound = false;
			for (int j = 0; j < pDestinationSlotsSize; j++)
			{
				boolFound = false;
				for (int i = 0; i < this.maxBusSegments; i++)
				{
					if (arrDestinationSlots[j] >= this.pSlots[i][1] && arrDestinationSlots[j] <= this.pSlots[i][2])
					{
						boolFound = true;
						// bus segment as destination slot
						pDestinationBusSegment[j] = this.pSlots[i][0];

						if (pSourceBusSegment == pDestinationBusSegment[j])
						{
							isSourceSlotsExist = true;
						}

						// The caller's starting count of 1 stands for the first destination's
						// segment. If the source is at either end of the bus and that segment is
						// not its neighbour, one more is added for the segment in between.
						// Example: source 1 and destination segment 3 raise the count from 1 to 2.
						if (j == 0)
						{
							if (pSourceBusSegment == this.minBusSegments && pDestinationBusSegment[j] > (pSourceBusSegment + 1))
							{
								maxBusSegmentCount++;
							}
							else if (pSourceBusSegment == this.maxBusSegments && pDestinationBusSegment[j] < (pSourceBusSegment - 1))
							{
								maxBusSegmentCount++;
							}
						}
						else
						{
							// Each further destination in a new segment adds one, plus one more
							// when the walk skips a segment. Example: source 1 with destinations
							// in segments 2 and 4 gives 1, then +2 for segment 4 and the skipped
							// segment 3, so 3. Gaps are counted only when the source is in the
							// first or last segment.
							if (pDestinationBusSegment[j - 1] != pDestinationBusSegment[j])
							{
								if (pSourceBusSegment == this.minBusSegments && (pDestinationBusSegment[j - 1] + 1) < pDestinationBusSegment[j])
								{
									maxBusSegmentCount++;
								}
								else if (pSourceBusSegment == this.maxBusSegments && (pDestinationBusSegment[j - 1] - 1) > pDestinationBusSegment[j])
								{
									maxBusSegmentCount++;
								}
								maxBusSegmentCount++;
							}
						}
						break;
					}
					else
					{
						if (boolFound) break;
					}
				}
				if (!boolFound)
				{
					nResult = j;
					return nResult;
				}

			}
			return nResult;
		}

		/// <summary>
		/// Fills pBusSegment, in walk order, with the segments the path passes through, using the
		/// same rules as the count in ValidateDestBusSegmentFromSlot. Each new destination segment
		/// is written, preceded by a filler segment where one is skipped. busSegmentCount ends as
		/// the number of entries written. Example: source 1 and destination segments 2 and 4 give
		/// {2, 3, 4}.
		/// </summary>
		internal void GetBusSegmentListFromSrcAndDestSlots(int intSlotCount,
			int pSourceBusSegment, int[] pDestinationBusSegment,
			ref int[] pBusSegment, ref int busSegmentCount)
		{
			busSegmentCount = 0;

			for (int j = 0; j < intSlotCount; j++)
			{
				if (j == 0)
				{
					if (pSourceBusSegment == this.minBusSegments && pDestinationBusSegment[j] > (pSourceBusSegment + 1))
					{
						pBusSegment[busSegmentCount] = (pSourceBusSegment + 1);
						busSegmentCount++;
					}
					if (pSourceBusSegment == this.maxBusSegments && pDestinationBusSegment[j] < (pSourceBusSegment - 1))
					{
						pBusSegment[busSegmentCount] = (pSourceBusSegment - 1);
						busSegmentCount++;
					}

					pBusSegment[busSegmentCount] = (pDestinationBusSegment[j]);
					busSegmentCount++;
				}
				else
				{
					if ((pDestinationBusSegment[j - 1]) != pDestinationBusSegment[j])
					{
						if (pSourceBusSegment == this.minBusSegments && (pDestinationBusSegment[j - 1] + 1) < pDestinationBusSegment[j])
						{
							pBusSegment[busSegmentCount] = (pDestinationBusSegment[j - 1] + 1);
							busSegmentCount++;
						}
						if (pSourceBusSegment == this.maxBusSegments && (pDestinationBusSegment[j - 1] - 1) > pDestinationBusSegment[j])
						{
							pBusSegment[busSegmentCount] = (pDestinationBusSegment[j - 1] - 1);
							busSegmentCount++;
						}
						pBusSegment[busSegmentCount] = (pDestinationBusSegment[j]);
						busSegmentCount++;
					}
				}
			}
		}

		private int SetReservationAndRouteBetweenSlots(int PreferredTriggerLine, int maxBusSegmentCount,
			int[] pBusSegment, bool reservationOnly, int pSourceBusSegment,
			ref int targetTriggerLine)
		{
			int nResult = 0;
			int nResultTemp = 0;
			int reservationResult;
			bool nResultBool;
			bool routeResult;
			int[] pTriggerLine = new int[maxBusSegmentCount];
			int[] pBusSegmentEx = new int[maxBusSegmentCount];

			int i, iTotalReservation;
			i = -1;
			bool isErrorOccur = false;
			iTotalReservation = maxBusSegmentCount;

			for (; i <= this.maxTriggerLine; i++)
			{
				if (i == -1)
				{
					targetTriggerLine = PreferredTriggerLine;
				}
				else
				{
					if (i == PreferredTriggerLine)
					{
						continue;
					}

					targetTriggerLine = i;
				}


				// Reset for each line because the validator decrements it for every segment that
				// is already held and reused.
				iTotalReservation = maxBusSegmentCount;

				nResultBool = this.GetValidBusSegmentListForReservationAndTriggerLine(
					maxBusSegmentCount, pBusSegment, targetTriggerLine,
					reservationOnly, pSourceBusSegment,
					ref iTotalReservation, ref pTriggerLine, ref pBusSegmentEx);
				if (nResultBool)
				{
					nResultTemp = 0;

					// When every segment is already held, no reservation call is made. nResultTemp
					// = -1 matches the index-of-failure value that means no entry failed, so
					// routing still runs.
					if (iTotalReservation == 0)
					{
						reservationResult = 0;
						nResultTemp = -1;
					}
					else
					{
						int[] pBus = new int[iTotalReservation];
						int[] pTrigger = new int[iTotalReservation];
						// Copies the entries not marked -1 into bus and line arrays of length
						// iTotalReservation, keeping their pairs aligned.
						int k = 0;
						for (int m = 0; m < maxBusSegmentCount; m++)
						{
							if (pBusSegmentEx[m] != -1)
							{
								pBus[k] = pBusSegmentEx[m];
								pTrigger[k] = pTriggerLine[m];
								k = k + 1;
							}
						}

						reservationResult = FuncWrapper.Pxi9Wrapper_SetReservationMultiple(
							this.pPxi9Dll, this.m_TmSession,
							iTotalReservation, pBus, pTrigger, out nResultTemp);
						pBus = null;
						pTrigger = null;
					}
					// A failed reservation moves the search on to the next line. So does a failed
					// route whose rollback succeeded.
					if (reservationResult == 0 && nResultTemp == -1)
					{
						isErrorOccur = false;
						routeResult = SetTriggerRouteBetweenSlots(
							maxBusSegmentCount, pSourceBusSegment,
							pBusSegment, pBusSegmentEx, targetTriggerLine,
							iTotalReservation, ref isErrorOccur);
						if (routeResult)
						{
							break;
						}
						else
						{
							if (isErrorOccur)
							{
								nResult = KTMTrig_ERROR_TRIGGER_PATH_OPERATION_PARTIAL_FAILURE;
								break;
							}
						}
					}
				}
			}
			// i passes maxTriggerLine only when the loop ran out without a break, meaning every
			// line was tried and none worked.
			if (i > this.maxTriggerLine)
			{
				nResult = KtMTrig_ERROR_INSUFFICIENT_TRIGGER_RESOURCES_AVAILABLE;//Trigger Resource unavailable
			}
			return nResult;


		}

		/// <summary>
		/// Checks one trigger line on every segment of the path. It copies segment and line into
		/// pBusSegmentEx and pTriggerLine, then marks with -1, and subtracts from iReservation,
		/// each segment this route can reuse without a new reservation. Returns false at the first
		/// conflict. A failed GetLineInformation leaves that entry as it is.
		/// </summary>
		internal bool GetValidBusSegmentListForReservationAndTriggerLine(
			int maxBusSegmentCount, int[] pBusSegment,
			int targetTriggerLine, bool reservationOnly,
			int pSourceBusSegment, ref int iReservation,
			ref int[] pTriggerLine, ref int[] pBusSegmentEx)
		{
			int iCount, nGStatus;
			bool boolFound;
			bool nResult = true;
			int pType = -1, pDestBus = -1;
			string pSource = string.Empty, pDestSource = string.Empty;
			string pLastSource = string.Empty;

			int iLastBus = -1;
			iCount = 0;

			for (int j = 0; j < maxBusSegmentCount; j++)
			{
				pTriggerLine[j] = targetTriggerLine;
				pBusSegmentEx[j] = pBusSegment[j];
				nGStatus = FuncWrapper.Pxi9Wrapper_GetLineInformation(this.pPxi9Dll,
					this.m_TmSession, pBusSegment[j], targetTriggerLine,
					out pType, out pDestBus, out iLastBus, out pSource);
				if (nGStatus == 0)
				{
					boolFound = false;
					// Type 0 means nobody holds this segment and line; QueryReservationOwner
					// reports it with an empty owner. The destination and owner values are
					// therefore reset.
					if (pType == 0)
					{
						pDestBus = 0;
						iLastBus = -1;
						pLastSource = string.Empty;
					}
					else
					{
						pLastSource = pSource;
						// boolFound becomes true when the line's destination bus is one of the
						// segments in this route.
						if (pDestBus > 0 && pDestBus <= maxBusSegments)
						{
							for (int k = 0; k < maxBusSegmentCount; k++)
							{
								if (pDestBus == pBusSegment[k])
								{
									boolFound = true;
									break;
								}
							}
						}
					}
					// For a source at either end of the bus, the line is refused when it shows
					// type 2, when it is held at all while only a reservation is wanted, or when
					// another label owns it. A type 1 entry that is unowned or owned by this
					// client is reused.
					if (pSourceBusSegment == minBusSegments || pSourceBusSegment == maxBusSegments)
					{
						if ((pType == 2)
							|| (reservationOnly && pType == 1)
							|| (pLastSource != gCurrentClientLabel
								&& pLastSource != string.Empty))
						{
							nResult = false;
							break;
						}
						else if (pType == 1)
						{
							pTriggerLine[j] = -1;
							pBusSegmentEx[j] = -1;
							iReservation--;
						}
					}
					else
					{
						// For a source in a middle segment, the rules also look at the destination
						// bus reported for the line. The first test in this chain that matches
						// decides the outcome.
						if ((pType == 2
									&& pBusSegment[j] != pSourceBusSegment)
								|| (pType == 1
									&& pBusSegment[j] != pSourceBusSegment
									&& pDestBus == pBusSegment[j])
								|| (reservationOnly && pType != 0)
								|| (boolFound
									|| (pLastSource != gCurrentClientLabel
										&& pLastSource != string.Empty)))
						{
							nResult = false;
							break;
						}
						else if ((pType == 1
									&& pBusSegment[j] != pSourceBusSegment
									&& pDestBus != pBusSegment[j])
								|| (pType == 2
									&& pBusSegment[j] == pSourceBusSegment
									&& pDestBus != pBusSegment[j]))
						{
							pTriggerLine[j] = -1;
							pBusSegmentEx[j] = -1;
							iReservation--;
						}
						else if (pType == 2
								|| (reservationOnly
									&& pType == 1))
						{
							nResult = false;
							break;
						}
						else if (pType == 1)
						{
							pTriggerLine[j] = -1;
							pBusSegmentEx[j] = -1;
							iReservation--;
						}
					}
				}

			}

			// For a two-segment path, the segment at the far end of the bus is checked as well. If
			// it shows type 2 owned by another label, or the query fails, the line is refused.
			// Example: with segments 1 to 3 and the source in 1, segment 3 is checked.
			if (maxBusSegmentCount == 2)
			{
				if (nResult)
				{
					if (pSourceBusSegment == minBusSegments)
					{
						iCount = maxBusSegments;
					}
					else if (pSourceBusSegment == maxBusSegments)
					{
						iCount = minBusSegments;
					}
					else
					{
						for (int j = 0; j < maxBusSegmentCount; j++)
						{
							if (pSourceBusSegment != pBusSegment[j])
							{
								if (pBusSegment[j] == minBusSegments)
								{
									iCount = maxBusSegments;
								}
								else
								{
									iCount = minBusSegments;
								}
								break;
							}

						}
					}
					nGStatus = FuncWrapper.Pxi9Wrapper_GetLineInformation(
						this.pPxi9Dll, this.m_TmSession, iCount,
						targetTriggerLine, out pType, out pDestBus,
						out iLastBus, out pSource);
					if (nGStatus == 0)
					{
						if (pType == 2)
						{
							pDestSource = pSource;
							if (pDestSource != gCurrentClientLabel)
							{
								nResult = false;
							}
						}
					}
					else
					{
						nResult = false;
					}
				}
			}

			return nResult;
		}

		/// <summary>
		/// Routes the target line along pBusSegment, skipping the source segment. A segment next to
		/// the source is fed from the source, and any other from the previous entry in the list. On
		/// a failed route it clears the routes made so far and the reservations just made, then
		/// returns false. isErrorOccur is true only if that rollback itself failed.
		/// </summary>
		internal bool SetTriggerRouteBetweenSlots(int maxBusSegmentCount,
			int pSourceBusSegment, int[] pBusSegment, int[] pBusSegmentEx,
			int targetTriggerLine, int iReservation, ref bool isErrorOccur)
		{
			bool nResult = true;
			int nGStatus;
			int clearStatus;
			for (int j = 0; j < maxBusSegmentCount; j++)
			{
				if (pSourceBusSegment != pBusSegment[j])
				{
					int pSourceBus = 0;
					if ((pSourceBusSegment + 1 == pBusSegment[j])
							|| (pSourceBusSegment - 1 == pBusSegment[j]))
					{
						pSourceBus = pSourceBusSegment;
					}
					else
					{
						// This relies on pBusSegment being in walk order, which
						// GetBusSegmentListFromSrcAndDestSlots provides.
						pSourceBus = pBusSegment[j - 1];
					}
					nGStatus = FuncWrapper.Pxi9Wrapper_SetRoute(this.pPxi9Dll, m_TmSession, pSourceBus, targetTriggerLine, pBusSegment[j], targetTriggerLine);
					if (nGStatus != 0)
					{
						isErrorOccur = false;
						for (int i = 0; i < j; i++)
						{
							if (pSourceBusSegment != pBusSegment[i])
							{
								clearStatus = FuncWrapper.Pxi9Wrapper_ClearRoute(this.pPxi9Dll, m_TmSession, pBusSegment[i], targetTriggerLine);
								if (clearStatus != 0)
								{
									isErrorOccur = true;
									break;
								}
							}
						}
						if (isErrorOccur)
						{
							break;
						}
						// Undoes the reservations made for this attempt, so that the caller can
						// try the next line from a clean state.
						for (int i = 0; i < iReservation; i++)
						{
							clearStatus = FuncWrapper.Pxi9Wrapper_SetReservation(this.pPxi9Dll, m_TmSession, pBusSegmentEx[i], targetTriggerLine, FuncWrapper.DiscoveredChassisDataFromIniFile_GetPXI9SetReservationClear());
							if (clearStatus != 0)
							{
								isErrorOccur = true;
								break;
							}
						}

						nResult = false;
						break;
					}
				}
			}

			return nResult;
		}

		/// <summary>
		/// Clears the route into every non-source segment of the path on the given line, stopping
		/// at the first failure. If the first clear fails, the native status is returned. If a
		/// later one fails, PARTIAL_FAILURE is returned, because earlier clears have already taken
		/// effect.
		/// </summary>
		internal int ClearRouteBetweenSlots(int maxBusSegmentCount,
			int pSourceBusSegment, int[] pBusSegment, int destinationTriggerLine)
		{
			int nResult = 0;
			bool isErrorOccur = false;
			for (int j = 0; j < maxBusSegmentCount; j++)
			{
				if (pSourceBusSegment != pBusSegment[j])
				{
					if (pSourceBusSegment != pBusSegment[j])
					{
						nResult = FuncWrapper.Pxi9Wrapper_ClearRoute(this.pPxi9Dll, m_TmSession, pBusSegment[j], destinationTriggerLine);
						if (nResult != 0)
						{
							if (isErrorOccur)
							{
								nResult = KTMTrig_ERROR_TRIGGER_PATH_OPERATION_PARTIAL_FAILURE;
							}
							return nResult;
						}
						isErrorOccur = true;
					}
				}
			}

			return nResult;
		}

		/// <summary>
		/// Releases the reservation on each path segment whose line shows type 1. A segment is
		/// skipped when a neighbouring segment shows type 2 with this segment as its destination
		/// bus. A failed release on the first segment returns its status, and on a later segment
		/// PARTIAL_FAILURE. Otherwise it returns the status of the last native call.
		/// </summary>
		internal int ClearReservationBetweenSlots(int maxBusSegmentCount,
			int[] pBusSegment, int destinationTriggerLine)
		{
			int nGStatus = 0;
			int pType = -1, pDestBus = -1, pLastBus = -1;
			string pSource = string.Empty;
			for (int i = 0; i < maxBusSegmentCount; i++)
			{
				nGStatus = FuncWrapper.Pxi9Wrapper_GetLineInformation(
					this.pPxi9Dll, this.m_TmSession, pBusSegment[i],
					destinationTriggerLine, out pType, out pDestBus,
					out pLastBus, out pSource);
				if (pType == 1 && nGStatus == 0)
				{
					if ((pBusSegment[i] - 1) >= minBusSegments)
					{
						nGStatus = FuncWrapper.Pxi9Wrapper_GetLineInformation(
							this.pPxi9Dll, this.m_TmSession,
							pBusSegment[i] - 1, destinationTriggerLine,
							out pType, out pDestBus, out pLastBus, out pSource);
						if (pType == 2
								&& pDestBus == (pBusSegment[i]))
						{
							continue;
						}
					}
					if ((pBusSegment[i] + 1) <= maxBusSegments)
					{
						nGStatus = FuncWrapper.Pxi9Wrapper_GetLineInformation(
							this.pPxi9Dll, this.m_TmSession,
							pBusSegment[i] + 1, destinationTriggerLine,
							out pType, out pDestBus, out pLastBus, out pSource);
						if (pType == 2
								&& pDestBus == (pBusSegment[i]))
						{
							continue;
						}

					}
					nGStatus = FuncWrapper.Pxi9Wrapper_SetReservation(this.pPxi9Dll,
						this.m_TmSession, pBusSegment[i],
						destinationTriggerLine,
						FuncWrapper.DiscoveredChassisDataFromIniFile_GetPXI9SetReservationClear());
					if (nGStatus != 0)
					{
						if (i == 0)
						{
							break;
						}
						else
						{
							nGStatus = KTMTrig_ERROR_TRIGGER_PATH_OPERATION_PARTIAL_FAILURE;
							break;
						}
					}
				}
			}

			return nGStatus;
		}

		/// <summary>
		/// Looks only at the options before the DriverSetup part. When it finds simulate=true
		/// (compared without regard to case), it sets simulationMode and rebuilds the string from
		/// the options seen so far, then simulate=false, then the DriverSetup part onward. Example:
		/// "Cache=false, Simulate=true, DriverSetup=Model=X" becomes "Cache=false,
		/// simulate=false,DriverSetup=Model=X". Without a DriverSetup part, the string is returned
		/// unchanged.
		/// </summary>
		internal string ResetSimulationMode(string userInputOptions)
		{
			string outOptions = userInputOptions;

			int driverSetupStartIdx = outOptions.ToLower(CultureInfo.CurrentCulture).IndexOf("driversetup=", StringComparison.OrdinalIgnoreCase);
			string driverSetupOption = string.Empty;
			if (driverSetupStartIdx >= 0)
			{
				string[] comOptions = outOptions.Substring(0, driverSetupStartIdx).Split(',');

				foreach (string item in comOptions)
				{
					if (item.Trim().Length > 0)
					{
						int findIdx = item.IndexOf("=", StringComparison.OrdinalIgnoreCase);
						if (findIdx >= 0 && item.Substring(0, findIdx).Trim().ToLower() == "simulate")
						{
							if (item.Substring(findIdx + 1).Trim().ToLower() == "true")
							{
								this.simulationMode = true;
								if (driverSetupOption != string.Empty) { driverSetupOption += ", "; }
								outOptions = string.Format(CultureInfo.CurrentCulture, "{0}simulate=false,{1}", driverSetupOption, outOptions.Substring(driverSetupStartIdx));
								break;
							}
						}
						else
						{
							if (driverSetupOption != string.Empty) { driverSetupOption += ", "; }
							driverSetupOption += item;
						}
					}
				}
			}
			return outOptions;
		}
		/// <summary>
		/// Sets isInstrumentModelEmpty to false when a non-empty model is given either as Model=...
		/// or nested, as in "DriverSetup=Model=M9019A". The nested value is split at its first '='.
		/// </summary>
		internal void ValidateOptionModel(string userInputOptions)
		{
			// An empty string leaves isInstrumentModelEmpty true.
			if (userInputOptions == string.Empty)
			{
				// options is empty
				return;
			}

			string[] comOptions = userInputOptions.Split(',');

			foreach(string item in comOptions)
			{
				if (item.Trim().Length > 0)
				{
					int findIdx = item.IndexOf("=", StringComparison.OrdinalIgnoreCase);
					if (findIdx >= 0)
					{
						string optionName = item.Substring(0, findIdx).Trim();
						string optionValue = item.Substring(findIdx + 1).Trim();

						if (optionName.ToLower(CultureInfo.CurrentCulture) == "model") 
						{
							if (optionValue != string.Empty)
							{
								this.isInstrumentModelEmpty = false;
								return;
							}
						}
						else
						{
							// The nested test only requires that "model" appears somewhere in the
							// value along with an '='. The first non-empty model found ends the
							// scan.
							if (optionValue.ToLower(CultureInfo.CurrentCulture).Contains("model") && optionValue.Contains("="))
							{
								findIdx = optionValue.IndexOf("=", StringComparison.OrdinalIgnoreCase);
								string modelValue = optionValue.Substring(findIdx + 1).Trim();
								if (modelValue != string.Empty)
								{
									this.isInstrumentModelEmpty = false;
									return;
								}
							}

						}
					}
				}
			}
		}
		#endregion

		#region IIviDriver
		/// <summary>
		/// Each wrapper in these interface regions takes the driver lock, checks that the object is
		/// not disposed, and forwards to the base class's default implementation. Members marked
		/// Lock = false skip the lock.
		/// </summary>
		[DriverProperty(SuppressPollInstrumentErrors = true)]
		public new IIviDriverOperation DriverOperation
		{
			[NimbusCompilerModified]
			get
			{
				using (AcquireLock())
				{
					CheckDisposed();
					return DefaultImplementation.Inherent.DriverOperation;
				}
			}
		}

		[DriverProperty(SuppressPollInstrumentErrors = true)]
		public new IIviDriverIdentity Identity
		{
			[NimbusCompilerModified]
			get
			{
				using (AcquireLock())
				{
					CheckDisposed();
					return DefaultImplementation.Inherent.Identity;
				}
			}
		}

		[DriverProperty(SuppressPollInstrumentErrors = true)]
		public new IIviDriverUtility Utility
		{
			[NimbusCompilerModified]
			get
			{
				using (AcquireLock())
				{
					CheckDisposed();
					return DefaultImplementation.Inherent.Utility;
				}
			}
		}

		[DriverMethod(SuppressPollInstrumentErrors = true)]
		[NimbusCompilerModified]
		public void Close()
		{
			using (AcquireLock())
			{
				CheckDisposed();
				DefaultImplementation.Inherent.Close();
			}
		}
		#endregion
		#region IIviDriverIdentity
		/// <summary>
		/// The identity getters read values that InitializeIdentification stored on the session.
		/// </summary>
		[DriverProperty(Lock = false, SuppressPollInstrumentErrors = true)]
		string IIviDriverIdentity.InstrumentManufacturer
		{
			[NimbusCompilerModified]
			get
			{
				CheckDisposed();
				return base.Session.InstrumentManufacturer;
			}
		}

		[DriverProperty(Lock = false, SuppressPollInstrumentErrors = true)]
		string IIviDriverIdentity.InstrumentModel
		{
			[NimbusCompilerModified]
			get
			{
				CheckDisposed();
				return base.Session.InstrumentModel;
			}
		}

		[DriverProperty(Lock = false, SuppressPollInstrumentErrors = true)]
		string IIviDriverIdentity.InstrumentFirmwareRevision
		{
			[NimbusCompilerModified]
			get
			{
				CheckDisposed();
				return base.Session.InstrumentFirmwareRevision;
			}
		}

		[DriverProperty(Lock = false, SuppressPollInstrumentErrors = true)]
		string IIviDriverIdentity.Identifier
		{
			[NimbusCompilerModified]
			get
			{
				CheckDisposed();
				return DefaultImplementation.Inherent.Identifier;
			}
		}

		[DriverProperty(Lock = false, SuppressPollInstrumentErrors = true)]
		int IIviDriverIdentity.SpecificationMajorVersion
		{
			[NimbusCompilerModified]
			get
			{
				CheckDisposed();
				return DefaultImplementation.Inherent.SpecificationMajorVersion;
			}
		}
		[DriverProperty(Lock = false, SuppressPollInstrumentErrors = true)]
		int IIviDriverIdentity.SpecificationMinorVersion
		{
			[NimbusCompilerModified]
			get
			{
				CheckDisposed();
				return DefaultImplementation.Inherent.SpecificationMinorVersion;
			}
		}

		[DriverMethod(SuppressPollInstrumentErrors = true)]
		[NimbusCompilerModified]
		string[] IIviDriverIdentity.GetSupportedInstrumentModels()
		{
			using (AcquireLock())
			{
				CheckDisposed();
				return DefaultImplementation.Inherent.GetSupportedInstrumentModels();
			}
		}

		[DriverMethod(SuppressPollInstrumentErrors = true)]
		[NimbusCompilerModified]
		string[] IIviDriverIdentity.GetGroupCapabilities()
		{
			using (AcquireLock())
			{
				CheckDisposed();
				return DefaultImplementation.Inherent.GetGroupCapabilities();
			}
		}
		#endregion IIviDriverIdentity

		#region IIviDriverOperation

		[DriverEvent(SuppressPollInstrumentErrors = true)]
		event EventHandler<WarningEventArgs> IIviDriverOperation.Warning
		{
			[NimbusCompilerModified]
			add
			{
				using (AcquireLock())
				{
					CheckDisposed();
					base.Warning += value;
				}
			}
			[NimbusCompilerModified]
			remove
			{
				using (AcquireLock())
				{
					CheckDisposed();
					base.Warning -= value;
				}
			}
		}

		#region RunTimeCoercion
		[DriverEvent(SuppressPollInstrumentErrors = true)]
		event EventHandler<CoercionEventArgs> IIviDriverOperation.Coercion
		{
			[NimbusCompilerModified]
			add
			{
				using (AcquireLock())
				{
					CheckDisposed();
					base.Coercion += value;
				}
			}
			[NimbusCompilerModified]
			remove
			{
				using (AcquireLock())
				{
					CheckDisposed();
					base.Coercion -= value;

				}
			}
		}
		#endregion RunTimeCoercion

		#region InterchangeCheckWarning
		[DriverEvent(SuppressPollInstrumentErrors = true)]
		event EventHandler<InterchangeCheckWarningEventArgs> IIviDriverOperation.InterchangeCheckWarning
		{
			[NimbusCompilerModified]
			add
			{
				using (AcquireLock())
				{
					CheckDisposed();
					// Interchange-check warnings are not supported, so subscribing and
					// unsubscribing both throw.
					throw ErrorService.OperationNotSupported("IIviDriverOperation", "InterchangeCheckWarning");
				}
			}
			[NimbusCompilerModified]
			remove
			{
				using (AcquireLock())
				{
					CheckDisposed();
					throw ErrorService.OperationNotSupported("IIviDriverOperation", "InterchangeCheckWarning");
				}
			}
		}
		#endregion

		[DriverProperty(SuppressPollInstrumentErrors = true)]
		string IIviDriverOperation.LogicalName
		{
			[NimbusCompilerModified]
			get
			{
				using (AcquireLock())
				{
					CheckDisposed();
					return DefaultImplementation.Inherent.LogicalName;
				}
			}
		}

		[DriverProperty(SuppressPollInstrumentErrors = true)]
		string IIviDriverOperation.IOResourceDescriptor
		{
			[NimbusCompilerModified]
			get
			{
				using (AcquireLock())
				{
					CheckDisposed();
					return DefaultImplementation.Inherent.IOResourceDescriptor;
				}
			}
		}

		[DriverProperty(SuppressPollInstrumentErrors = true)]
		bool IIviDriverOperation.Cache
		{
			[NimbusCompilerModified]
			get
			{
				using (AcquireLock())
				{
					CheckDisposed();
					return DefaultImplementation.Inherent.Cache;
				}
			}
			[NimbusCompilerModified]
			set
			{
				using (AcquireLock())
				{
					CheckDisposed();
					DefaultImplementation.Inherent.Cache = value;
				}
			}
		}

		[DriverProperty(SuppressPollInstrumentErrors = true)]
		bool IIviDriverOperation.QueryInstrumentStatus
		{
			[NimbusCompilerModified]
			get
			{
				using (AcquireLock())
				{
					CheckDisposed();
					return DefaultImplementation.Inherent.QueryInstrumentStatus;
				}
			}
			[NimbusCompilerModified]
			set
			{
				using (AcquireLock())
				{
					CheckDisposed();
					DefaultImplementation.Inherent.QueryInstrumentStatus = value;
				}
			}
		}

		[DriverProperty(SuppressPollInstrumentErrors = true)]
		bool IIviDriverOperation.RangeCheck
		{
			[NimbusCompilerModified]
			get
			{
				using (AcquireLock())
				{
					CheckDisposed();
					return DefaultImplementation.Inherent.RangeCheck;
				}
			}
			[NimbusCompilerModified]
			set
			{
				using (AcquireLock())
				{
					CheckDisposed();
					DefaultImplementation.Inherent.RangeCheck = value;
				}
			}
		}

		[DriverProperty(SuppressPollInstrumentErrors = true)]
		bool IIviDriverOperation.Simulate
		{
			[NimbusCompilerModified]
			get
			{
				using (AcquireLock())
				{
					CheckDisposed();
					return DefaultImplementation.Inherent.Simulate;
				}
			}
			[NimbusCompilerModified]
			set
			{
				using (AcquireLock())
				{
					CheckDisposed();
					DefaultImplementation.Inherent.Simulate = value;
				}
			}
		}

		[DriverProperty(SuppressPollInstrumentErrors = true)]
		string IIviDriverOperation.DriverSetup
		{
			[NimbusCompilerModified]
			get
			{
				using (AcquireLock())
				{
					CheckDisposed();
					return DefaultImplementation.Inherent.DriverSetup;
				}
			}
		}
		[DriverMethod(SuppressPollInstrumentErrors = true)]
		[NimbusCompilerModified]
		void IIviDriverOperation.ResetInterchangeCheck()
		{
			using (AcquireLock())
			{
				CheckDisposed();
				DefaultImplementation.Inherent.ResetInterchangeCheck();
			}
		}

		[DriverMethod(SuppressPollInstrumentErrors = true)]
		[NimbusCompilerModified]
		void IIviDriverOperation.InvalidateAllAttributes()
		{
			using (AcquireLock())
			{
				CheckDisposed();
				DefaultImplementation.Inherent.InvalidateAllAttributes();
			}
		}

		#endregion IIviDriverOperation

		#region IIviDriverUtility
		[DriverMethod(SuppressPollInstrumentErrors = true)]
		[NimbusCompilerModified]
		ErrorQueryResult IIviDriverUtility.ErrorQuery()
		{
			using (AcquireLock())
			{
				CheckDisposed();

				int errorCode = 0;
				// ErrorQuery does not query the chassis. It always reports code 0 with the
				// library's no-error text.
				string description = NclResources.ErrorQueryNoError;

				return new ErrorQueryResult(errorCode, description);
			}
		}

		[DriverMethod(SuppressPollInstrumentErrors = true)]
		[NimbusCompilerModified]
		SelfTestResult IIviDriverUtility.SelfTest()
		{
			using (AcquireLock())
			{
				CheckDisposed();

				int selfTestResult = 0;
				// SelfTest likewise always reports a pass without touching hardware.
				string selfTestMessage = NclResources.SelfTestPassed;

				return new SelfTestResult(selfTestResult, selfTestMessage);
			}
		}

		[DriverMethod(SuppressPollInstrumentErrors = true)]
		[NimbusCompilerModified]
		void IIviDriverUtility.Disable()
		{
			using (AcquireLock())
			{
				// Does nothing beyond the disposal check.
				CheckDisposed();
			}
		}

		[DriverMethod(SuppressPollInstrumentErrors = true)]
		[NimbusCompilerModified]
		void IIviDriverUtility.ResetWithDefaults()
		{
			using (AcquireLock())
			{
				CheckDisposed();

				// The actual reset is done through Utility.Reset after ResetVars.
				ResetVars();
				this.Utility.Reset();
			}
		}
		[DriverMethod(SuppressPollInstrumentErrors = true)]
		[NimbusCompilerModified]
		void IIviDriverUtility.Reset()

		{
			using (AcquireLock())
			{ 
				CheckDisposed();

				string strIviApi = "Reset";

				this.ResetVars();

				// In simulation only this client's lines are freed. On hardware the trigger
				// manager's clear-all call is made on this session.
				if (this.Session.InitOptions.SimulationEnabled || this.simulationMode)
				{
					this.KtMTrig_resetClientSimulationParameters();
					return;
				}

				int result = 0;

				if (!gIsChassisOpen)
				{
					throw new KtMTrigException(string.Format(CultureInfo.CurrentCulture, ERROR_NOT_INITIALIZED, ""));
				}

				// Clear All Routes & Reservations
				result = FuncWrapper.Pxi9Wrapper_ClearAllRoutesAndReservations(pPxi9Dll,m_TmSession);
				if (result != 0)
				{
					throw new KtMTrigException(this.LookupInstrumentError(result, strIviApi, false));
				}
			}
		}
		/// <summary>
		/// Marked Lock = false and called without AcquireLock. It returns the lock object from the
		/// default implementation.
		/// </summary>
		[DriverMethod(Lock = false, SuppressPollInstrumentErrors = true)]
		[NimbusCompilerModified]
		IIviDriverLock IIviDriverUtility.Lock()
		{
			CheckDisposed();
			return DefaultImplementation.Inherent.Lock();
		}

		[DriverMethod(Lock = false, SuppressPollInstrumentErrors = true)]
		[NimbusCompilerModified]
		IIviDriverLock IIviDriverUtility.Lock(PrecisionTimeSpan maxTime)
		{
			CheckDisposed();
			return DefaultImplementation.Inherent.Lock(maxTime);
		}
		#endregion

		#region IIviComponentIdentity
		[DriverProperty(Lock = false, SuppressPollInstrumentErrors = true)]
		string IIviComponentIdentity.Description
		{
			[NimbusCompilerModified]
			get
			{
				CheckDisposed();
				return DefaultImplementation.Inherent.Description;
			}
		}
		[DriverProperty(Lock = false, SuppressPollInstrumentErrors = true)]
		string IIviComponentIdentity.Revision
		{
			[NimbusCompilerModified]
			get
			{
				CheckDisposed();
				return DefaultImplementation.Inherent.Revision;
			}
		}
		[DriverProperty(Lock = false, SuppressPollInstrumentErrors = true)]
		string IIviComponentIdentity.Vendor
		{
			[NimbusCompilerModified]
			get
			{
				CheckDisposed();
				return DefaultImplementation.Inherent.Vendor;
			}
		}
		#endregion

		#region IKtMTrig
		[DriverProperty(SuppressPollInstrumentErrors = true)]
		public IKtMTrigSystem System
		{
			[NimbusCompilerModified]
			get
			{
				using (AcquireLock())
				{
					CheckDisposed();
					// System, PXI9 and Administration all return this same object, viewed through
					// a different interface.
					return this;
				}
			}
		}
		#endregion
		#region Driver Class Members

		/// <summary>
		/// Connects a source slot to one or more destination slots on one trigger line and returns
		/// the line used. Simulation checks slot numbers against 1-18 and reserves one line in the
		/// per-line table. On hardware, slots are mapped to bus segments, the segment walk is
		/// built, and SetReservationAndRouteBetweenSlots finds a line, trying the preferred one
		/// first.
		/// </summary>
		[DriverMethod]
		[NimbusCompilerModified]
		public int SetTriggerPathBetweenSlots(int sourceSlot,
				int[] destinationSlots, int preferredTriggerLine)
		{
			using (AcquireLock())
			{
				CheckDisposed();
				if (destinationSlots == null)
				{
					throw new ArgumentNullException("destinationSlots");
				}

				int assignedTriggerLine = -1;
				int nResult = 0;
				string strIviProcedureName = "SetTriggerPathBetweenSlots";

				// Slot paths are refused on AXIe chassis; gIsPxiChassis was set from the chassis
				// type in InitializeIO.
				if (!this.gIsPxiChassis)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_FUNCTION_NOT_SUPPORTED,
						"Method not supported by AXIe Chassis.", strIviProcedureName));
				}

				if (this.Session.InitOptions.SimulationEnabled)
				{
					if (sourceSlot < 1)
					{
						throw new KtMTrigException(
							string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", sourceSlot, strIviProcedureName, "sourceSlot"));
					}
					else if (sourceSlot > 18)
					{
						// In simulation, slots above 18 are reported as too many slots; the
						// chassis table is not consulted.
						throw new KtMTrigException(
							this.LookupIviError(KTMTRIG_ERROR_NOT_THAT_MANY_SLOTS, strIviProcedureName));
					}
					if (destinationSlots == null)
					{
						throw new KtMTrigException(
							string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", "", strIviProcedureName, "destinationSlots"));
					}

					int countSlot = destinationSlots.Length;
					for (int i = 0; i < countSlot; i++)
					{
						if (destinationSlots[i] < 1)
						{
							throw new KtMTrigException(
								string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", destinationSlots.ToString(),
								strIviProcedureName, "destinationSlots"));
						}
						else if (destinationSlots[i] > 18)
						{
							throw new KtMTrigException(
								this.LookupIviError(KTMTRIG_ERROR_NOT_THAT_MANY_SLOTS, strIviProcedureName));
						}
					}
					if (countSlot < 1)
					{
						throw new KtMTrigException(
							string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", countSlot.ToString(),
							strIviProcedureName, "destinationSlots"));
					}
					else  //validate if there is source slot exist in destination slots.
					{
						for (int i = 0; i < countSlot; i++)
						{
							if (destinationSlots[i] == sourceSlot)
							{
								throw new KtMTrigException(
									string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE,
									"DestinationSlots have contain SourceSlot", sourceSlot.ToString(),
									strIviProcedureName, "destinationSlots"));
							}
						}
					}

					if (preferredTriggerLine < this.minTriggerLine || preferredTriggerLine > this.maxTriggerLine)
					{
						throw new KtMTrigException(
							string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", preferredTriggerLine.ToString(),
							strIviProcedureName, "preferredTriggerLine"));
					}

					int targetTriggerLine = preferredTriggerLine;
					int lineIndex = -1;
					for (; lineIndex <= this.maxTriggerLine; lineIndex++)
					{
						if (lineIndex > -1)
						{
							targetTriggerLine = lineIndex;
							if (targetTriggerLine == preferredTriggerLine)
							{
								if (lineIndex != this.maxTriggerLine)
									continue;
								else
								{
									assignedTriggerLine = -1;
									throw new KtMTrigException(this.LookupIviError(KtMTrig_ERROR_INSUFFICIENT_TRIGGER_RESOURCES_AVAILABLE, strIviProcedureName));
								}

							}
						}
						nResult = this.ReserveTriggerLine(targetTriggerLine);
						if (nResult == 0)
						{
							assignedTriggerLine = targetTriggerLine;
							break;
						}
						else
						{
							if (lineIndex == this.maxTriggerLine)
							{
								assignedTriggerLine = -1;
								throw new KtMTrigException(this.LookupIviError(KtMTrig_ERROR_INSUFFICIENT_TRIGGER_RESOURCES_AVAILABLE, strIviProcedureName));
							}
						}
					}
				}
				else
				{
					bool boolFound = false;
					bool sortASC = true;
					bool boolSourceExist = false;
					int pSourceBusSegment = 0;
					if (!gIsChassisOpen)
					{
						throw new KtMTrigException(
							string.Format(CultureInfo.CurrentCulture, ERROR_NOT_INITIALIZED, ""));
					}

					//////////////////////////////////
					// Call function to get backplane
					// classification from pxisys.ini
					//////////////////////////////////
					nResult = FuncWrapper.DiscoveredChassisDataFromIniFile_ChassisTriggerBridgeClassification(clsDiscoveredChassisDataFromIniFile);
					// The bridge classification call must succeed before slot mapping. Only its
					// status is used here.
					if (nResult != 0)
					{
						throw new KtMTrigException(this.LookupInstrumentError(nResult, strIviProcedureName, false));
					}

					// This assumes no gaps in slot values, this could be improved to consider
					// gaps as specified by chassis and as read from pxisys.ini configuration file.
					sortASC = true;

					pSourceBusSegment = 0;

					// Sets pSourceBusSegment and, for a source in the last segment, makes sortASC
					// false.
					boolFound = ValidateSrcBusSegmentFromSlot(sourceSlot, ref sortASC, ref pSourceBusSegment);
					if (!boolFound)
					{
						// A slot above the highest slot of the last segment is reported as too
						// many slots. Any other miss, such as slot 0, is reported as an invalid
						// value.
						if (sourceSlot > this.pSlots[this.maxBusSegments - 1][2])
						{
							//Parameter is greater than maxBusSegment and invalid
							throw new KtMTrigException(this.LookupIviError(KTMTRIG_ERROR_NOT_THAT_MANY_SLOTS, strIviProcedureName));
						}

						throw new KtMTrigException(
							string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", sourceSlot.ToString(),
							strIviProcedureName, "sourceSlot"));
					}
					if (preferredTriggerLine < this.minTriggerLine || preferredTriggerLine > this.maxTriggerLine)
					{
						throw new KtMTrigException(
							string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", preferredTriggerLine.ToString(), 
							strIviProcedureName, "preferredTriggerLine"));
					}

					if (destinationSlots == null)
					{
						throw new KtMTrigException(
							string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", "",
							strIviProcedureName, "destinationSlots"));
					}
					int destinationSlotsSize = destinationSlots.Length;
					// The caller's array is sorted, and possibly reversed, in place.
					Array.Sort(destinationSlots);
					// Descending order makes the walk run from the top segment downward when the
					// source is in the last segment. Example: destinations {3, 15, 8} become {3,
					// 8, 15}, or {15, 8, 3} for a source in the top segment.
					if (!sortASC)
					{
						Array.Reverse(destinationSlots);
					}

					int[] pDestinationBusSegment = new int[destinationSlotsSize];

					// Starts at 1 for the first destination's segment;
					// ValidateDestBusSegmentFromSlot adds to it.
					int maxBusSegmentCount = 1; int invalidSlotDestNum = -1;
					invalidSlotDestNum = ValidateDestBusSegmentFromSlot(
						destinationSlots,pSourceBusSegment, destinationSlotsSize,
						ref pDestinationBusSegment,ref boolSourceExist, ref maxBusSegmentCount);
					if (invalidSlotDestNum != -1)
					{
						if (destinationSlots[invalidSlotDestNum] > this.pSlots[this.maxBusSegments - 1][2])
						{
							//Parameter is greater than maxBusSegment and invalid
							pDestinationBusSegment = null;
							throw new KtMTrigException(this.LookupIviError(KTMTRIG_ERROR_NOT_THAT_MANY_SLOTS, strIviProcedureName));
						}
						else
						{
							//Parameter is less than minBusSegment and invalid
							pDestinationBusSegment = null;
							throw new KtMTrigException(
								string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", destinationSlots[invalidSlotDestNum].ToString(),
								strIviProcedureName, "destinationSlots"));
						}
					}

					// When no destination shares the source's segment, the source segment is added
					// to the list, which needs one more entry.
					if (!boolSourceExist)
					{
						maxBusSegmentCount++;
					}

					if (destinationSlotsSize < 1)
					{
						pDestinationBusSegment = null;
						throw new KtMTrigException(
							string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", destinationSlotsSize.ToString(),
							strIviProcedureName, "detinationSlotsSize"));
					}

					//validate if there is source slot exist in destination slots.
					for (int j = 0; j < destinationSlotsSize; j++)
					{
						if (destinationSlots[j] == sourceSlot)
						{
							pDestinationBusSegment = null;
							throw new KtMTrigException(
								string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", destinationSlotsSize.ToString(),
								strIviProcedureName, "destinationSlots"));
						}
					}

					if (preferredTriggerLine < this.minTriggerLine || preferredTriggerLine > this.maxTriggerLine)
					{
						pDestinationBusSegment = null;
						throw new KtMTrigException(
							string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", preferredTriggerLine.ToString(),
							strIviProcedureName, "preferredTriggerLine"));
					}

					// Sized from the final count, so the walk plus the optional source entry fit
					// exactly.
					int[] pBusSegment = new int[maxBusSegmentCount];
					int busSegmentCount = 0;

					this.GetBusSegmentListFromSrcAndDestSlots(
						destinationSlotsSize, pSourceBusSegment,
						pDestinationBusSegment, ref pBusSegment, ref busSegmentCount);
					// The source segment goes in the entry after the walk, making it the last
					// entry.
					if (!boolSourceExist)
					{
						pBusSegment[busSegmentCount] = pSourceBusSegment;
					}
					// reservationOnly holds when the path is the source's own segment alone, which
					// happens when every destination shares the source segment. Then a reservation
					// is enough and no route is set.
					bool reservationOnly = false;
					if (maxBusSegmentCount == 1 && pBusSegment[maxBusSegmentCount - 1] == pSourceBusSegment)
					{
						reservationOnly = true;
					}

					int targetTriggerLine = -1;
					// Any non-zero result, including a partial failure, reaches the caller as
					// insufficient trigger resources.
					nResult = SetReservationAndRouteBetweenSlots(
						preferredTriggerLine, maxBusSegmentCount,
						pBusSegment, reservationOnly, pSourceBusSegment,
						ref targetTriggerLine);
					if (nResult == 0)
					{
						assignedTriggerLine = targetTriggerLine;
					}
					else
					{
						pDestinationBusSegment = null;
						pBusSegment = null;
						throw new KtMTrigException(this.LookupIviError(KtMTrig_ERROR_INSUFFICIENT_TRIGGER_RESOURCES_AVAILABLE, strIviProcedureName));
					}

					pDestinationBusSegment = null;
					pBusSegment = null;
				}
				PollInstrumentErrors(); return assignedTriggerLine;
			}
		}

		/// <summary>
		/// Reserves one bus segment and trigger line for this client. In simulation only the line
		/// is reserved, since the table has no segment dimension. On hardware the reserve flag
		/// value is taken from the chassis data helper.
		/// </summary>
		[DriverMethod]
		[NimbusCompilerModified]
		public void SetReservation(int busSegment, int triggerLine)
		{
			using (AcquireLock())
			{
				CheckDisposed();
				string strIviProcedureName = "SetReservation";
				int nResult = 0;

				if (busSegment < this.minBusSegments || busSegment > this.maxBusSegments)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", busSegment.ToString(), 
						strIviProcedureName, "busSegment"));
				}
				if (triggerLine < this.minTriggerLine || triggerLine > this.maxTriggerLine)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", triggerLine.ToString(),
						strIviProcedureName, "triggerLine"));
				}

				if (this.Session.InitOptions.SimulationEnabled)
				{
					nResult = this.ReserveTriggerLine(triggerLine);
					if (nResult != 0)
					{
						throw new KtMTrigException(this.LookupIviError(nResult, strIviProcedureName));
					}
				}
				else
				{
					if (!gIsChassisOpen)
					{
						throw new KtMTrigException(
							string.Format(CultureInfo.CurrentCulture, ERROR_NOT_INITIALIZED, ""));
					}

					nResult = FuncWrapper.Pxi9Wrapper_SetReservation(
								pPxi9Dll, m_TmSession, busSegment,
								triggerLine, FuncWrapper.DiscoveredChassisDataFromIniFile_GetPXI9SetReservationReserve());
					if (nResult != 0)
					{
						throw new KtMTrigException(this.LookupInstrumentError(nResult, strIviProcedureName, false));
					}
				}
				PollInstrumentErrors();
			}
		}

		#endregion Driver Class Members

		#region IKtMTrigPXI9

		[DriverProperty(SuppressPollInstrumentErrors = true)]
		public IKtMTrigPXI9 PXI9
		{
			[NimbusCompilerModified]
			get
			{
				using (AcquireLock())
				{
					CheckDisposed();
					return this;
				}
			}
		}
		#endregion
		#region Driver Class Members

		/// <summary>
		/// Releases one bus segment and trigger line. In simulation only the owner may free the
		/// line; on hardware the release flag comes from the chassis data helper.
		/// </summary>
		[DriverMethod]
		[NimbusCompilerModified]
		public void ClearReservation(int busSegment, int triggerLine)
		{
			using (AcquireLock())
			{
				CheckDisposed();
				string strIviProcedureName = "ClearReservation";
				int nResult = 0;

				if (busSegment < this.minBusSegments || busSegment > this.maxBusSegments)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", busSegment.ToString(),
						strIviProcedureName, "busSegment"));
				}
				if (triggerLine < this.minTriggerLine || triggerLine > this.maxTriggerLine)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", triggerLine.ToString(),
						strIviProcedureName, "triggerLine"));
				}

				if (this.Session.InitOptions.SimulationEnabled)
				{
					nResult = this.ClearTriggerLine(triggerLine);
					if (nResult != 0)
					{
						throw new KtMTrigException(this.LookupIviError(nResult, strIviProcedureName));
					}
				}
				else
				{
					if (!gIsChassisOpen)
					{
						throw new KtMTrigException(
							string.Format(CultureInfo.CurrentCulture, ERROR_NOT_INITIALIZED, ""));
					}
					nResult = FuncWrapper.Pxi9Wrapper_SetReservation(
						pPxi9Dll, m_TmSession, busSegment, triggerLine,
						FuncWrapper.DiscoveredChassisDataFromIniFile_GetPXI9SetReservationClear());
					if (nResult != 0)
					{
						throw new KtMTrigException(this.LookupInstrumentError(nResult, strIviProcedureName, false));
					}
				}
				PollInstrumentErrors();
			}
		}

		/// <summary>
		/// Undoes a path made by SetTriggerPathBetweenSlots on a known line. It rebuilds the same
		/// segment list from the same slots and checks that every segment shows such a path with
		/// one common owner. It then clears the routes and, after that, the reservations.
		/// Simulation applies the slot checks and then only frees the line.
		/// </summary>
		[DriverMethod]
		[NimbusCompilerModified]
		public void ClearTriggerPathBetweenSlots(int sourceSlot, int[] destinationSlots, int triggerLine)
		{
			using (AcquireLock())
			{
				CheckDisposed();
				if (destinationSlots == null)
				{
					throw new ArgumentNullException("destinationSlots");
				}
				string strIviProcedureName = "ClearTriggerPathBetweenSlots";
				int nResult = 0;

				if (!gIsPxiChassis)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_FUNCTION_NOT_SUPPORTED,
						"Method not supported by AXIe Chassis.", strIviProcedureName));
				}

				if (this.Session.InitOptions.SimulationEnabled)
				{
					if (sourceSlot < 1)
					{
						throw new KtMTrigException(
							string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", sourceSlot, strIviProcedureName, "sourceSlot"));
					}
					else if (sourceSlot > 18)
					{
						throw new KtMTrigException(
							this.LookupIviError(KTMTRIG_ERROR_NOT_THAT_MANY_SLOTS, strIviProcedureName));
					}
					if (destinationSlots == null)
					{
						throw new KtMTrigException(
							string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", "", strIviProcedureName, "destinationSlots"));
					}
					int countSlot = destinationSlots.Length;
					for (int j = 0; j < countSlot; j++)
					{
						if (destinationSlots[j] < 1)
						{
							throw new KtMTrigException(
								string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", destinationSlots.ToString(),
								strIviProcedureName, "destinationSlots"));
						}
						else if (destinationSlots[j] > 18)
						{
							throw new KtMTrigException(
								this.LookupIviError(KTMTRIG_ERROR_NOT_THAT_MANY_SLOTS, strIviProcedureName));
						}
					}

					if (countSlot < 1)
					{
						throw new KtMTrigException(
							string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", countSlot.ToString(),
							strIviProcedureName, "destinationSlots"));
					}
					else  //validate if there is source slot exist in destination slots.
					{
						for (int j = 0; j < countSlot; j++)
						{
							if (destinationSlots[j] == sourceSlot)
							{
								throw new KtMTrigException(
									string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE,
									"DestinationSlots have contain SourceSlot", sourceSlot.ToString(),
									strIviProcedureName, "destinationSlots"));
							}
						}
					}

					if (triggerLine < this.minTriggerLine || triggerLine > this.maxTriggerLine)
					{
						throw new KtMTrigException(
							string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", triggerLine.ToString(),
							strIviProcedureName, "triggerLine"));
					}


					// In simulation the line is freed only if this client owns it; no path state
					// is checked.
					nResult = this.ClearTriggerLine(triggerLine);
					if (nResult != 0)
					{
						throw new KtMTrigException(this.LookupIviError(nResult, strIviProcedureName));
					}
				}
				else
				{
					bool boolSourceExist = false;
					bool sortASC = true;
					bool boolFound = false;
					int pSourceBusSegment = 0;

					if (!gIsChassisOpen)
					{
						throw new KtMTrigException(
							string.Format(CultureInfo.CurrentCulture, ERROR_NOT_INITIALIZED, ""));
					}

					// Call function to get backplane classification
					// classification from pxisys.ini
					nResult = FuncWrapper.DiscoveredChassisDataFromIniFile_ChassisTriggerBridgeClassification(clsDiscoveredChassisDataFromIniFile);
					if (nResult != 0)
					{
						throw new KtMTrigException(this.LookupInstrumentError(nResult, strIviProcedureName, false));
					}

					//source slot is greater than max bus segment, we return an error
					sortASC = true;
					pSourceBusSegment = 0;
					boolSourceExist = false;

					// Same slot-to-segment mapping and sort order as in
					// SetTriggerPathBetweenSlots, so the rebuilt segment list matches the one used
					// when the path was set.
					boolFound = this.ValidateSrcBusSegmentFromSlot(sourceSlot, ref sortASC, ref pSourceBusSegment);
					if (!boolFound)
					{
						if (sourceSlot > this.pSlots[this.maxBusSegments - 1][2])
						{
							//Parameter is greater than maxBusSegment and invalid
							throw new KtMTrigException(this.LookupIviError(KTMTRIG_ERROR_NOT_THAT_MANY_SLOTS, strIviProcedureName));
						}

						throw new KtMTrigException(
							string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", sourceSlot.ToString(),
							strIviProcedureName, "sourceSlot"));
					}

					if (destinationSlots == null)
					{
						throw new KtMTrigException(
							string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", "",
							strIviProcedureName, "destinationSlots"));
					}
					int destinationSlotsSize = destinationSlots.Length;
					Array.Sort(destinationSlots);
					if (!sortASC)
					{
						Array.Reverse(destinationSlots);
					}

					int[] pDestinationBusSegment = new int[destinationSlotsSize];

					int maxBusSegmentCount = 1;
					int invalidSlotDestNum = -1;
					invalidSlotDestNum = this.ValidateDestBusSegmentFromSlot(
						destinationSlots, pSourceBusSegment,
						destinationSlotsSize, ref pDestinationBusSegment,
						ref boolSourceExist, ref maxBusSegmentCount);
					if (invalidSlotDestNum != -1)
					{
						if (destinationSlots[invalidSlotDestNum] > this.pSlots[this.maxBusSegments - 1][2])
						{
							//Parameter is greater than maxBusSegment and invalid
							pDestinationBusSegment = null;
							throw new KtMTrigException(this.LookupIviError(KTMTRIG_ERROR_NOT_THAT_MANY_SLOTS, strIviProcedureName));
						}
						else
						{
							//Parameter is less than minBusSegment and invalid
							pDestinationBusSegment = null;
							throw new KtMTrigException(
								string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", destinationSlots[invalidSlotDestNum].ToString(),
								strIviProcedureName, "destinationSlots"));
						}
					}

					if (!boolSourceExist)
					{
						maxBusSegmentCount++;
					}

					if (destinationSlotsSize < 1)
					{
						pDestinationBusSegment = null;
						throw new KtMTrigException(
							string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", destinationSlotsSize.ToString(),
							strIviProcedureName, "destinationSlots"));
					}

					//validate if there is source slot exist in destination slots.
					for (int j = 0; j < destinationSlotsSize; j++)
					{
						if (destinationSlots[j] == sourceSlot)
						{
							pDestinationBusSegment = null;
							throw new KtMTrigException(
								string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", destinationSlotsSize.ToString(),
								strIviProcedureName, "destinationSlots"));
						}
					}

					if (triggerLine < this.minTriggerLine || triggerLine > this.maxTriggerLine)
					{
						pDestinationBusSegment = null;
						throw new KtMTrigException(
							string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", triggerLine.ToString(),
							strIviProcedureName, "triggerLine"));
					}

					int[] pBusSegment = new int[maxBusSegmentCount];
					int busSegmentCount = 0;

					this.GetBusSegmentListFromSrcAndDestSlots(
						destinationSlotsSize, pSourceBusSegment, pDestinationBusSegment,
						ref pBusSegment, ref busSegmentCount);
					// As when the path was set, the source segment is the last entry when no
					// destination shares it.
					if (!boolSourceExist)
					{
						pBusSegment[busSegmentCount] = pSourceBusSegment;
					}
					int type = -1, destBus = -1, lastBus = -1;
					string lastSource = string.Empty, source = string.Empty;

					for (int j = 0; j < maxBusSegmentCount; j++)
					{
						FuncWrapper.Pxi9Wrapper_GetLineInformation(
							this.pPxi9Dll, this.m_TmSession, pBusSegment[j],
							triggerLine, out type, out destBus, out lastBus, out lastSource);
						// Every non-source segment must show type 2, and for a source at either
						// end of the bus its reported destination bus must be the neighbour on the
						// source side. A single-segment path must not show type 2. Any mismatch is
						// reported as a path that does not exist.
						if (type == 0
							|| (pBusSegment[j] == pSourceBusSegment
									&& type == 0)
							|| (pBusSegment[j] != pSourceBusSegment
									&& type != 2)
							|| (pBusSegment[j] != pSourceBusSegment
								&& type == 2
								&& pSourceBusSegment == this.maxBusSegments
								&& (destBus) != ((pBusSegment[j]) + 1))
							|| (pBusSegment[j] != pSourceBusSegment
								&& type == 2
								&& pSourceBusSegment == this.minBusSegments
								&& (destBus) != ((pBusSegment[j]) - 1))
							|| (maxBusSegmentCount == 1
								&& type == 2))
						{
							pDestinationBusSegment = null;
							pBusSegment = null;
							throw new KtMTrigException(this.LookupIviError(KTMTrig_ERROR_TRIGGER_PATH_DOES_NOT_EXIST, strIviProcedureName));
						}
						// Every segment must report the same owner label as the first one.
						if (j == 0)
						{
							source = lastSource;
						}
						else
						{
							if (source != lastSource)
							{
								pDestinationBusSegment = null;
								pBusSegment = null;
								throw new KtMTrigException(this.LookupIviError(KTMTrig_ERROR_TRIGGER_PATH_DOES_NOT_EXIST, strIviProcedureName));
							}
						}
					}

					//---------------------------------
					// Clear Routes From Surce To Dest
					//---------------------------------
					nResult = this.ClearRouteBetweenSlots(
							maxBusSegmentCount, pSourceBusSegment,
							pBusSegment, triggerLine);
					// Routes are cleared before reservations. ClearReservationBetweenSlots skips
					// any segment that a neighbour still names as a route destination, so clearing
					// reservations first would leave those segments held.
					if (nResult != 0)
					{
						if (nResult == KTMTrig_ERROR_TRIGGER_PATH_OPERATION_PARTIAL_FAILURE)
						{
							pDestinationBusSegment = null;
							pBusSegment = null;
							throw new KtMTrigException(this.LookupIviError(KTMTrig_ERROR_TRIGGER_PATH_OPERATION_PARTIAL_FAILURE, strIviProcedureName));
						}
						else
						{
							pDestinationBusSegment = null;
							pBusSegment = null;
							throw new KtMTrigException(this.LookupInstrumentError(nResult, strIviProcedureName, false));
						}
					}

					nResult = this.ClearReservationBetweenSlots(
						maxBusSegmentCount, pBusSegment, triggerLine);
					if (nResult != 0)
					{
						if (nResult == KTMTrig_ERROR_TRIGGER_PATH_OPERATION_PARTIAL_FAILURE)
						{
							pDestinationBusSegment = null;
							pBusSegment = null;
							throw new KtMTrigException(this.LookupIviError(KTMTrig_ERROR_TRIGGER_PATH_OPERATION_PARTIAL_FAILURE, strIviProcedureName));
						}
						else
						{
							pDestinationBusSegment = null;
							pBusSegment = null;
							throw new KtMTrigException(this.LookupInstrumentError(nResult, strIviProcedureName, false));
						}
					}
				}
				PollInstrumentErrors();
			}
		}

		#endregion Driver Class Members

		#region IKtMTrigSystem

		[DriverProperty(Lock = false, SuppressPollInstrumentErrors = true)]
		string IKtMTrigSystem.SerialNumber
		{
			[NimbusCompilerModified]
			get
			{
				CheckDisposed();
				// Simulation returns a fixed serial number.
				if (this.Session.InitOptions.SimulationEnabled)
				{
					return "SIM2345678";
				}
				return this.Session.InstrumentSerialNumber;
			}
		}

		[DriverProperty]
		string IKtMTrigSystem.ClientLabel
		{
			[NimbusCompilerModified]
			get
			{
				using (AcquireLock())
				{
					CheckDisposed();
					// Returns the label held in gCurrentClientLabel, which RedefineClientLabel may
					// have changed since initialization.
					PollInstrumentErrors();
					return this.gCurrentClientLabel;
				}
			}
		}

		[Simulation(SimulationMode.ConstantValue, Default = "1")]
		[DriverProperty]
		int IKtMTrigSystem.SegmentCount
		{
			[NimbusCompilerModified]
			get
			{
				using (AcquireLock())
				{
					CheckDisposed();

					int i32_value = 0;
					// Simulation reports a single segment; hardware reports maxBusSegments.
					if (this.Session.InitOptions.SimulationEnabled)
					{
						i32_value = 1;
					}
					else
					{
						i32_value = this.maxBusSegments;
					}
					PollInstrumentErrors(); return i32_value;
				}
			}
		}

		[DriverMethod]
		[NimbusCompilerModified]
		int IKtMTrigSystem.QueryHighSlotOfBusSegment(int busSegment)
		{
			using (AcquireLock())
			{
				CheckDisposed();
				string strIviProcedureName = "QueryHighSlotOfBusSegment";
				int nResult = 0;

				if (busSegment < this.minBusSegments || busSegment > this.maxBusSegments)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", busSegment.ToString(), 
						strIviProcedureName, "busSegment"));
				}

				// Simulation returns fixed slots: 4 as the high slot here and 1 as the low slot in
				// the companion query.
				if (this.Session.InitOptions.SimulationEnabled)
				{
					nResult = 4;
				}
				else
				{
					nResult = -1;
					if (!gIsChassisOpen)
					{
						throw new KtMTrigException(
							string.Format(CultureInfo.CurrentCulture, ERROR_NOT_INITIALIZED, ""));
					}
					// Returns -1 when no row has this segment number. The value is read from row
					// busSegment - 1, which is the matching row when segment numbers run 1, 2, 3
					// in order.
					for (int i = 0; i < this.maxBusSegments; i++)
					{
						if (this.pSlots[i][0] == busSegment)
						{
							nResult = this.pSlots[busSegment - 1][2];
							break;
						}
					}
				}

				PollInstrumentErrors(); return nResult;
			}
		}

		[DriverMethod]
		[NimbusCompilerModified]
		int IKtMTrigSystem.QueryLowSlotOfBusSegment(int busSegment)
		{
			using (AcquireLock())
			{
				CheckDisposed();
				string strIviProcedureName = "QueryLowSlotOfBusSegment";
				int nResult = 0;

				if (busSegment < this.minBusSegments || busSegment > this.maxBusSegments)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", busSegment.ToString(),
						strIviProcedureName, "busSegment"));
				}

				if (this.Session.InitOptions.SimulationEnabled)
				{
					nResult = 1;
				}
				else
				{
					nResult = -1;
					if (!gIsChassisOpen)
					{
						throw new KtMTrigException(
							string.Format(CultureInfo.CurrentCulture, ERROR_NOT_INITIALIZED, ""));
					}
					// Same lookup for the lowest slot, except that the loop does not stop at the
					// first match.
					for (int i = 0; i < this.maxBusSegments; i++)
					{
						if (this.pSlots[i][0] == busSegment)
						{
							nResult = this.pSlots[busSegment - 1][1];
						}
					}
				}

				PollInstrumentErrors(); return nResult;
			}
		}

		[DriverMethod]
		[NimbusCompilerModified]
		string IKtMTrigSystem.QueryReservationOwner(int busSegment, int triggerLine)
		{
			using (AcquireLock())
			{
				CheckDisposed();
				string strIviProcedureName = "QueryReservationOwner";
				string strOut = string.Empty;

				if (busSegment < this.minBusSegments || busSegment > this.maxBusSegments)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", busSegment.ToString(),
						strIviProcedureName, "busSegment"));
				}
				if (triggerLine < this.minTriggerLine || triggerLine > this.maxTriggerLine)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", triggerLine.ToString(),
						strIviProcedureName, "triggerLine"));
				}

				// Simulation answers per line and ignores busSegment.
				if (this.Session.InitOptions.SimulationEnabled)
				{
					if (this.gMySegmentPaths[triggerLine].reserved)
					{
						strOut = this.gMySegmentPaths[triggerLine].clientLabel;
					}
					else
					{
						strOut = string.Empty;
					}

					PollInstrumentErrors(); return strOut;
				}
				int nResult = 0, pType = 0, iDestBus = -1, iLastBus = -1;
				string sLastSource = string.Empty;
				if (!gIsChassisOpen)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_NOT_INITIALIZED, ""));
				}

				nResult = FuncWrapper.Pxi9Wrapper_GetLineInformation(
					this.pPxi9Dll, this.m_TmSession, busSegment,
					triggerLine, out pType, out iDestBus, out iLastBus, out sLastSource);
				if (nResult != 0)
					throw new KtMTrigException(this.LookupInstrumentError(nResult, strIviProcedureName, false));

				// Type 0 means no owner. Any other type returns the label reported by the trigger
				// manager.
				if (pType == 0)
				{
					strOut = string.Empty;
				}
				else
				{
					strOut = sLastSource;
				}

				PollInstrumentErrors(); return strOut;
			}
		}

		/// <summary>
		/// Moves the session to a new client label. On hardware a second session is opened under
		/// the new label before the old one is closed, so a failed open leaves the old session and
		/// label in place. In simulation only the label changes, and existing table entries keep
		/// their old owner.
		/// </summary>
		[DriverMethod]
		[NimbusCompilerModified]
		void IKtMTrigSystem.RedefineClientLabel(string clientLabel)
		{
			using (AcquireLock())
			{
				CheckDisposed();
				if (clientLabel == null)
				{
					throw new ArgumentNullException("clientLabel");
				}

				string strIviProcedureName = "RedefineClientLabel";
				int labelLength = clientLabel.Length;

				if (clientLabel == string.Empty)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE,
						"ClientLabel not allow to empty.", clientLabel, strIviProcedureName, "ClientLabel"));
				}

				// Same rule as for the DriverSetup label: the length must be below
				// PXISPEC_CLIENT_LABEL_MAX.
				if (labelLength >= this.PXISPEC_CLIENT_LABEL_MAX)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE,
						"Length is > 255 characters.", clientLabel, strIviProcedureName, "ClientLabel"));
				}

				if (clientLabel.Contains(",") || clientLabel.Contains("="))
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE,
						"ClientLabel cannot contain ',' or '=' .", clientLabel, strIviProcedureName, "ClientLabel"));
				}


				if (this.Session.InitOptions.SimulationEnabled)
				{
					this.gCurrentClientLabel = clientLabel;
					PollInstrumentErrors();
					return;
				}

				if (!gIsChassisOpen)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_NOT_INITIALIZED, ""));
				}

				int newTmSession = -1;
				int rtnStatus = 0;
				// The old session stays open until this call succeeds; it is closed only after the
				// new handle exists.
				rtnStatus = FuncWrapper.Pxi9Wrapper_OpenChassis(pPxi9Dll, gChassisNumber, clientLabel, ref newTmSession);
				if (rtnStatus != 0)
				{
					throw new KtMTrigException(this.LookupIviError(KTMTRIG_ERROR_FAILED_PXI9_TRIGGER_MGR_INITIALIZATION, strIviProcedureName));
				}

				if (gIsChassisOpen)
				{
					FuncWrapper.Pxi9Wrapper_CloseChassis(pPxi9Dll,m_TmSession);
					this.m_TmSession = newTmSession;
					this.gCurrentClientLabel = clientLabel;
				}

				PollInstrumentErrors();
			}
		}
		#endregion

		#region IKtMTrigSystemAdministration
		[DriverProperty(SuppressPollInstrumentErrors = true)]
		IKtMTrigSystemAdministration IKtMTrigSystem.Administration
		{
			[NimbusCompilerModified]
			get
			{
				using (AcquireLock())
				{
					CheckDisposed();
					return this;
				}
			}
		}
		#endregion

		#region IKtMTrigSystemAdministration

		/// <summary>
		/// Clears the routes and reservations of every client. After clearing its own, it scans
		/// every line and segment. Wherever something is still held, it switches to the owner's
		/// label, clears that owner's entries and confirms the entry is gone. The original label is
		/// restored at the end; if that fails, the session is closed and CONNECTION_LOST is thrown.
		/// </summary>
		[DriverMethod]
		[NimbusCompilerModified]
		void IKtMTrigSystemAdministration.ClearAllRoutesAndReservationsAllClients()
		{
			using (AcquireLock())
			{
				CheckDisposed();
				string strIviProcedureName = "SystemAdministration_ClearAllRoutesAndReservationsAllClients";
				int nResult = 0;

				if (this.Session.InitOptions.SimulationEnabled)
				{
					// Simulation frees every line in the table, whoever owns it.
					for (int i = 0; i <= this.maxTriggerLine; i++)
					{
						if (gMySegmentPaths[i].reserved)
						{
							gMySegmentPaths[i].reserved = false;
							gMySegmentPaths[i].clientLabel = string.Empty;
						}
					}
					PollInstrumentErrors();
					return;
				}

				int lineNumber = -1;
				int reserved = 0;
				int destBus = -1;
				int lastBus = -1;
				string myTmInstanceLabel = string.Empty;
				if (!gIsChassisOpen)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_NOT_INITIALIZED, ""));
				}

				string useThisClientLabel = string.Empty;
				//  Clear All Routes & Reservations
				nResult = FuncWrapper.Pxi9Wrapper_ClearAllRoutesAndReservations(
					pPxi9Dll, m_TmSession);
				if (nResult == 0)
				{
					for (lineNumber = this.minTriggerLine;
							lineNumber <= this.maxTriggerLine;
							lineNumber++)
					{
						for (int busSegment = this.minBusSegments;
								busSegment <= maxBusSegments; busSegment++)
						{
							nResult = FuncWrapper.Pxi9Wrapper_GetLineInformation(
								pPxi9Dll,
								m_TmSession, busSegment,
								lineNumber, out reserved,
								out destBus,
								out lastBus,
								out myTmInstanceLabel);
							if (nResult == 0)
							{
								//  Redefine client label, so we can attempt to clear the reservations and routes
								if (reserved > 0)
								{
									// The current label is saved once, before the first switch, so
									// that it can be restored later.
									if (useThisClientLabel == string.Empty)
									{
										useThisClientLabel = this.gCurrentClientLabel;
									}
									try
									{
										this.System.RedefineClientLabel(myTmInstanceLabel);

										nResult = FuncWrapper.Pxi9Wrapper_ClearAllRoutesAndReservations(
											this.pPxi9Dll, this.m_TmSession);
										if (nResult == 0)
										{
											nResult = FuncWrapper.Pxi9Wrapper_GetLineInformation(
												this.pPxi9Dll, this.m_TmSession,
												busSegment, lineNumber,
												out reserved, out destBus,
												out lastBus, out myTmInstanceLabel);
											// After the owner's clear, the same segment and line
											// must read back as free; anything else counts as a
											// failure.
											if (nResult != 0
													|| reserved > 0)
											{
												throw new KtMTrigException(this.LookupIviError(KTMTRIG_ERROR_FAILED_PXI9_TRIGGER_MGR_INITIALIZATION, strIviProcedureName));
											}
										}
										else
										{
											throw new KtMTrigException(this.LookupIviError(KTMTRIG_ERROR_FAILED_PXI9_TRIGGER_MGR_INITIALIZATION, strIviProcedureName));
										}
									}
									catch (Exception e)
									{
										// On any failure in the switch-and-clear step, the message
										// is written to the console and the saved label is
										// restored before the exception is rethrown.
										Console.WriteLine(e.Message);
										this.System.RedefineClientLabel(useThisClientLabel);
										throw;
									}
								}
							}
							else
							{
								throw new KtMTrigException(this.LookupIviError(KTMTRIG_ERROR_FAILED_PXI9_TRIGGER_MGR_INITIALIZATION, strIviProcedureName));
							}
						}
					}

					if (useThisClientLabel != string.Empty)
					{
						try
						{
							this.System.RedefineClientLabel(useThisClientLabel);
						}
						catch (Exception e)
						{
							Console.WriteLine(e.Message);
							// If the original label cannot be restored, the session is closed and
							// marked closed, so later hardware calls fail with not initialized.
							if (gIsChassisOpen)
							{
								FuncWrapper.Pxi9Wrapper_CloseChassis(
									pPxi9Dll, m_TmSession);
								gIsChassisOpen = false;
							}
							throw new KtMTrigException(this.LookupIviError(KTMTRIG_ERROR_CONNECTION_LOST, strIviProcedureName));
						}
					}
				}
				else
				{
					throw new KtMTrigException(
						this.LookupInstrumentError(nResult, strIviProcedureName, false));
				}
				PollInstrumentErrors();
			}
		}

		/// <summary>
		/// Clears every route and reservation held under the given label by switching the session
		/// to that label, clearing, and switching back. The clear status is checked only after the
		/// label has been restored, so the original label is put back even when the clear fails.
		/// </summary>
		[DriverMethod]
		[NimbusCompilerModified]
		void IKtMTrigSystemAdministration.ClearAllRoutesAndReservationsSingleClient(string clientLabel)
		{
			using (AcquireLock())
			{
				CheckDisposed();
				if (clientLabel == null)
				{
					throw new ArgumentNullException("clientLabel");
				}

				string strIviProcedureName = "SystemAdministration_ClearAllRoutesAndReservationsSingleClient";
				int nResult = 0;

				int labelLength = clientLabel.Length;

				if (clientLabel == null)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE,
						"ClientLabel not allow to null.", "", strIviProcedureName, "clientLabel"));
				}

				if (clientLabel == string.Empty)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE,
						"ClientLabel not allow to empty.", clientLabel, strIviProcedureName, "clientLabel"));
				}

				// Here a label exactly as long as PXISPEC_CLIENT_LABEL_MAX passes; only longer
				// labels are rejected.
				if (labelLength > this.PXISPEC_CLIENT_LABEL_MAX)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE,
						"Length is > 256 characters.", clientLabel, strIviProcedureName, "clientLabel"));
				}

				if (clientLabel.Contains(",") || clientLabel.Contains("="))
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE,
						"ClientLabel cannot contain ',' or '=' .", clientLabel, strIviProcedureName, "clientLabel"));
				}

				if (this.Session.InitOptions.SimulationEnabled)
				{
					// Only lines owned by the given label are freed.
					for (int i = 0; i <= this.maxTriggerLine; i++)
					{
						if (this.gMySegmentPaths[i].reserved && (this.gMySegmentPaths[i].clientLabel == clientLabel))
						{
							this.gMySegmentPaths[i].reserved = false;
							this.gMySegmentPaths[i].clientLabel = string.Empty;
						}
					}
					PollInstrumentErrors();
					return;
				}

				//  hold the driver level client label
				if (!gIsChassisOpen)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_NOT_INITIALIZED, ""));
				}
				string saveClientLabel = string.Empty;
				// No switch is needed when the label is already the current one. saveClientLabel
				// then stays empty, and no restore is done.
				if (clientLabel != this.gCurrentClientLabel)
				{
					saveClientLabel = this.gCurrentClientLabel;
					//  Redefine client label, so we can attempt to clear the reservations
					//  and routes
					try
					{
						this.System.RedefineClientLabel(clientLabel);
					}
					catch (Exception e)
					{
						Console.WriteLine(e.Message);
						throw;
					}
				}

				//  Clear All Routes & Reservations
				nResult = FuncWrapper.Pxi9Wrapper_ClearAllRoutesAndReservations(pPxi9Dll,m_TmSession);

				if (saveClientLabel != string.Empty)
				{
					try
					{
						this.System.RedefineClientLabel(saveClientLabel);
					}
					catch (Exception e)
					{
						Console.WriteLine(e.Message);
						if (gIsChassisOpen)
						{
							FuncWrapper.Pxi9Wrapper_CloseChassis(
								pPxi9Dll, m_TmSession);
							gIsChassisOpen = false;
						}
						throw new KtMTrigException(this.LookupIviError(KTMTRIG_ERROR_CONNECTION_LOST, strIviProcedureName));
					}
				}
				if (nResult != 0)
				{
					throw new KtMTrigException(this.LookupInstrumentError(nResult, strIviProcedureName, false));
				}

				PollInstrumentErrors();
			}
		}

		#endregion

		#region IKtMTrigPXI9

		[DriverMethod]
		[NimbusCompilerModified]
		void IKtMTrigPXI9.ClearAllRoutesAndReservations()
		{
			using (AcquireLock())
			{
				CheckDisposed();
				string strIviProcedureName = "PXI9_ClearAllRoutesAndReservations";

				// Simulation calls ClearTriggerLine on each line. That frees only this client's
				// lines, and the error codes returned for other lines are ignored.
				if (this.Session.InitOptions.SimulationEnabled)
				{
					for (int i = 0; i <= this.maxTriggerLine; i++)
					{
						this.ClearTriggerLine(i);
					}
					PollInstrumentErrors();
					return;
				}

				int nResult = 0;
				if (!gIsChassisOpen)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_NOT_INITIALIZED, ""));
				}
				nResult = FuncWrapper.Pxi9Wrapper_ClearAllRoutesAndReservations(pPxi9Dll, m_TmSession);
				if (nResult != 0)
				{
					throw new KtMTrigException(this.LookupInstrumentError(nResult, strIviProcedureName, false));
				}
				PollInstrumentErrors();
			}
		}
		[DriverMethod]
		[NimbusCompilerModified]
		void IKtMTrigPXI9.ClearRoute(int destinationBusSegment, int destinationTriggerLine)
		{
			using (AcquireLock())
			{
				CheckDisposed();
				string strIviProcedureName = "PXI9_ClearRoute";
				int nResult = 0;

				if (!this.gIsPxiChassis)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_FUNCTION_NOT_SUPPORTED,
						"Method not supported by AXIe Chassis.", strIviProcedureName));
				}

				if (destinationBusSegment < this.minBusSegments || destinationBusSegment > this.maxBusSegments)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", destinationBusSegment.ToString(),
						strIviProcedureName, "destinationBusSegment"));
				}
				if (destinationTriggerLine < this.minTriggerLine || destinationTriggerLine > this.maxTriggerLine)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", destinationTriggerLine.ToString(),
					strIviProcedureName, "destinationTriggerLine"));
				}

				// After the range checks, simulation accepts the call and changes nothing.
				if (this.Session.InitOptions.SimulationEnabled)
				{
					PollInstrumentErrors();
					return;
				}

				nResult = 0;
				if (!gIsChassisOpen)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_NOT_INITIALIZED, ""));
				}

				nResult = FuncWrapper.Pxi9Wrapper_ClearRoute(pPxi9Dll, m_TmSession, destinationBusSegment, destinationTriggerLine);
				if (nResult != 0)
				{
					throw new KtMTrigException(this.LookupInstrumentError(nResult, strIviProcedureName, false));
				}

				PollInstrumentErrors();
			}
		}

		/// <summary>
		/// reserve must be 0 to release or 1 to reserve, and it is passed to the native call as
		/// given. SetReservation and ClearReservation above take their flag values from the chassis
		/// data helper instead.
		/// </summary>
		[DriverMethod]
		[NimbusCompilerModified]
		void IKtMTrigPXI9.SetReservation(int busSegment, int triggerLine, int reserve)
		{
			using (AcquireLock())
			{
				CheckDisposed();
				string strIviProcedureName = "PXI9_SetReservation";
				int nResult = 0;

				if (busSegment < this.minBusSegments || busSegment > this.maxBusSegments)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", busSegment.ToString(),
						strIviProcedureName, "busSegment"));
				}
				if (triggerLine < this.minTriggerLine || triggerLine > this.maxTriggerLine)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", triggerLine.ToString(),
					strIviProcedureName, "triggerLine"));
				}

				if (this.Session.InitOptions.SimulationEnabled)
				{
					switch (reserve)
					{
						case 0:
							nResult = this.ClearTriggerLine(triggerLine);
							break;
						case 1:
							nResult = this.ReserveTriggerLine(triggerLine);
							break;
						default:
							throw new KtMTrigException(
								string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", reserve.ToString(),
							strIviProcedureName, "reserve"));
					}

					if (nResult != 0)
					{
						throw new KtMTrigException(this.LookupIviError(nResult, strIviProcedureName));
					}

					PollInstrumentErrors();
					return;
				}
				if (!gIsChassisOpen)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_NOT_INITIALIZED, ""));
				}

				switch (reserve)
				{
					case 0:
					case 1:
						nResult = FuncWrapper.Pxi9Wrapper_SetReservation(
							pPxi9Dll, m_TmSession, busSegment, triggerLine, reserve);
						if (nResult != 0)
						{
							throw new KtMTrigException(this.LookupInstrumentError(nResult, strIviProcedureName, false));
						}
						break;
					default:
						throw new KtMTrigException(
							string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", reserve.ToString(),
							strIviProcedureName, "reserve"));
				}

				PollInstrumentErrors();
			}
		}

		[DriverMethod]
		[NimbusCompilerModified]
		void IKtMTrigPXI9.SetReservationMultiple(int[] busSegments, int[] triggerLines, out int indexOfFailure)
		{
			using (AcquireLock())
			{
				CheckDisposed();
				if (triggerLines == null)
				{
					throw new ArgumentNullException("triggerLines");
				}
				if (busSegments == null)
				{
					throw new ArgumentNullException("busSegments");
				}
				string strIviProcedureName = "PXI9_SetReservationMultiple";
				int nResult = 0;

				if (busSegments == null)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", "",
						strIviProcedureName, "busSegments"));
				}

				if (triggerLines == null)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", "",
						strIviProcedureName, "triggerLines"));
				}

				int iArrBusSegSize = busSegments.Length;
				int iArrTrigLineSize = triggerLines.Length;

				if (iArrBusSegSize < 0)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", iArrBusSegSize.ToString(), 
						strIviProcedureName, "busSegments"));
				}

				if (iArrTrigLineSize < 0)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", iArrTrigLineSize.ToString(),
						strIviProcedureName, "triggerLines"));
				}

				// The two arrays are paired by index, so their lengths must match.
				if (iArrBusSegSize != iArrTrigLineSize)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "BusSegments and TriggerLines arrays NOT the same size.", "",
						strIviProcedureName, ""));
				}

				for (int i = 0; i < iArrBusSegSize; i++)
				{
					if (busSegments[i] < this.minBusSegments || busSegments[i] > this.maxBusSegments)
					{
						throw new KtMTrigException(
							string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", busSegments.ToString(),
						strIviProcedureName, "busSegments"));
					}
				}

				for (int i = 0; i < iArrTrigLineSize; i++)
				{
					if (triggerLines[i] < this.minTriggerLine || triggerLines[i] > this.maxTriggerLine)
					{
						throw new KtMTrigException(
							string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", triggerLines.ToString(),
							strIviProcedureName, "triggerLines"));
					}
				}
				// In simulation every line is checked before any is reserved, so a failure leaves
				// the table unchanged and indexOfFailure points at the first line already held.
				// Bus segments are range-checked but not stored.
				if (this.Session.InitOptions.SimulationEnabled)
				{
					for (int i = 0; i < iArrTrigLineSize; i++)
					{
						if (gMySegmentPaths[triggerLines[i]].reserved)
						{
							indexOfFailure = i;
							throw new KtMTrigException(
								this.LookupIviError(KtMTrig_ERROR_LINE_ALREADY_RESERVED, strIviProcedureName));
						}
					}
					for (int i = 0; i < iArrTrigLineSize; i++)
					{
						this.ReserveTriggerLine(triggerLines[i]);
					}
					indexOfFailure = -1;

					PollInstrumentErrors();
					return;
				}

				if (!gIsChassisOpen)
				{
					throw new KtMTrigException(string.Format(CultureInfo.CurrentCulture, ERROR_NOT_INITIALIZED, ""));
				}

				nResult = FuncWrapper.Pxi9Wrapper_SetReservationMultiple(
					pPxi9Dll, m_TmSession, iArrBusSegSize,
					busSegments, triggerLines, out indexOfFailure);
				if (nResult != 0)
				{
					throw new KtMTrigException(this.LookupInstrumentError(nResult, strIviProcedureName, false));
				}

				PollInstrumentErrors();
			}
		}
		[DriverMethod]
		[NimbusCompilerModified]
		void IKtMTrigPXI9.SetRoute(int sourceBusSegment, int sourceTriggerLine, int destinationBusSegment, int destinationTriggerLine)
		{
			using (AcquireLock())
			{
				CheckDisposed();
				string strIviProcedureName = "PXI9_SetRoute";
				int nResult = 0;

				if (!this.gIsPxiChassis)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_FUNCTION_NOT_SUPPORTED,
						"Method not supported by AXIe Chassis.", strIviProcedureName));
				}

				if (sourceBusSegment < this.minBusSegments || sourceBusSegment > this.maxBusSegments)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", sourceBusSegment.ToString(),
						strIviProcedureName, "sourceBusSegment"));
				}
				if (destinationBusSegment < this.minBusSegments || destinationBusSegment > this.maxBusSegments)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", destinationBusSegment.ToString(),
						strIviProcedureName, "destinationBusSegment"));
				}
				if (sourceTriggerLine < this.minTriggerLine || sourceTriggerLine > this.maxTriggerLine)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", sourceTriggerLine.ToString(),
						strIviProcedureName, "sourceTriggerLine"));
				}
				if (destinationTriggerLine < this.minTriggerLine || destinationTriggerLine > this.maxTriggerLine)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_INVALID_VALUE, "", destinationTriggerLine.ToString(),
						strIviProcedureName, "destinationTriggerLine"));
				}

				if (this.Session.InitOptions.SimulationEnabled)
				{
					// Simulation accepts only routes between different segments on the same line.
					// It reserves the destination line for this client if the line is free.
					if (sourceBusSegment == destinationBusSegment || sourceTriggerLine != destinationTriggerLine)
					{
						throw new KtMTrigException(this.LookupIviError(KtMTrig_ERROR_CONFLICTING_ROUTE, strIviProcedureName));
					}

					if (!gMySegmentPaths[destinationTriggerLine].reserved)
					{
						nResult = this.ReserveTriggerLine(destinationTriggerLine);
						if (nResult != 0)
						{
							throw new KtMTrigException(this.LookupIviError(nResult, strIviProcedureName));
						}
					}

					PollInstrumentErrors();
					return;
				}

				if (!gIsChassisOpen)
				{
					throw new KtMTrigException(
						string.Format(CultureInfo.CurrentCulture, ERROR_NOT_INITIALIZED, ""));
				}
				nResult = FuncWrapper.Pxi9Wrapper_SetRoute(pPxi9Dll, m_TmSession,
					sourceBusSegment, sourceTriggerLine, destinationBusSegment, destinationTriggerLine);
				if (nResult != 0)
				{
					throw new KtMTrigException(this.LookupInstrumentError(nResult, strIviProcedureName, false));
				}

				PollInstrumentErrors();
			}
		}
		#endregion PXI9
		/// <summary>
		/// One entry of the simulated reservation table, indexed by trigger line: whether the line
		/// is held, and by which client label. A free entry has reserved false and an empty label,
		/// or null before its first use.
		/// </summary>
		internal struct SegmentState
		{
			internal bool reserved;
			internal string clientLabel;
		}
	}
}
