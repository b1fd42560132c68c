// Stand-in for the chassis library and its trigger manager (Keysight.CTrigUtilitiesWrapper), a device
// library that no registry serves: chassis data comes from pxisys.ini (the file named by PXISYS_INI, else
// pxisys.ini beside this assembly), and the trigger manager keeps its lines, reservations and routes in
// memory for the whole process. Handles are uint, sessions int, and 0 means success.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Keysight.CTrigUtilitiesWrapper
{
	public static class FuncWrapper
	{
		#region Types
		public enum ChassisType
		{
			KT_PXI_CHASSIS,
			KT_AXIE_CHASSIS
		}

		public enum StatusCodeType
		{
			PXIC_STATUS_FROM_CHASSIS,
			PXIC_STATUS_FROM_VISA,
			PXIC_STATUS_UNKNOWN_STATUS
		}

		private sealed class HeldLine
		{
			internal string Label;
			internal int FromBus;
		}

		private sealed class ManagerSession
		{
			internal int Chassis;
			internal string Label;
			internal Dictionary<string, string> Data;
		}
		#endregion

		#region Status codes and state
		private const int UNKNOWN_UTILITY_HANDLE = 1;
		private const int ERROR_UNSUPPORTED = -2;
		private const int ERROR_INVALID_PARAMETER = -3;
		private const int ERROR_LINE_NOT_RESERVED = -4;
		private const int ERROR_LINE_ALREADY_RESERVED = -5;
		private const int ERROR_CONFLICTING_ROUTE = -6;
		private const int ERROR_INVALID_CLIENT = -7;
		private const int ERROR_DISCONNECTED = -8;
		private const int ERROR_NOT_A_BACKPLANE = -100;
		private const int ERROR_NOT_DESCRIBED = -101;

		private static readonly Dictionary<int, string> statusTexts = new Dictionary<int, string>
		{
			{ ERROR_UNSUPPORTED, "The trigger manager does not support this route." },
			{ ERROR_INVALID_PARAMETER, "A parameter is not valid for this chassis." },
			{ ERROR_LINE_NOT_RESERVED, "The line is not reserved by this client." },
			{ ERROR_LINE_ALREADY_RESERVED, "The line is already reserved by this client." },
			{ ERROR_CONFLICTING_ROUTE, "The line is the destination of a route." },
			{ ERROR_INVALID_CLIENT, "The line is held by another client's reservation." },
			{ ERROR_DISCONNECTED, "The session is not connected to the chassis." },
			{ ERROR_NOT_A_BACKPLANE, "The resource is not a PXIn::BACKPLANE::INSTR address." },
			{ ERROR_NOT_DESCRIBED, "The chassis is not described in pxisys.ini." }
		};

		private static readonly Dictionary<uint, object> handles = new Dictionary<uint, object>();
		private static readonly Dictionary<int, ManagerSession> sessions = new Dictionary<int, ManagerSession>();
		private static readonly Dictionary<(int, int, int), HeldLine> heldLines = new Dictionary<(int, int, int), HeldLine>();
		private static uint lastHandle;
		private static int lastSession;
		#endregion

		#region Library constants
		public static int DiscoveredChassisDataFromIniFile_GetTriggerLineCount()
		{
			return 8;
		}

		public static int DiscoveredChassisDataFromIniFile_GetAXIeTriggerLine()
		{
			return 12;
		}

		public static int DiscoveredChassisDataFromIniFile_GetClientLabelMaxSize()
		{
			return 256;
		}

		public static int DiscoveredChassisDataFromIniFile_GetNumberBusSegmentsMax()
		{
			return 3;
		}

		public static int DiscoveredChassisDataFromIniFile_GetPXI9SetReservationReserve()
		{
			return 1;
		}

		public static int DiscoveredChassisDataFromIniFile_GetPXI9SetReservationClear()
		{
			return 0;
		}
		#endregion

		#region Handles
		private static uint Register(object target)
		{
			handles.Add(++lastHandle, target);
			return lastHandle;
		}

		private static void Release(uint handle)
		{
			handles.Remove(handle);
		}

		public static int ChassisVisaResourceUtility_Init(out uint handle)
		{
			handle = Register("ChassisVisaResourceUtility");
			return 0;
		}

		public static void ChassisVisaResourceUtility_Cleanup(uint handle)
		{
			Release(handle);
		}

		public static int ChassisVisaResourceUtility_ExtractChassisNumberFromVisaBackplaneRsrc(uint handle, string resource, ref short chassisNumber)
		{
			if (!handles.ContainsKey(handle))
			{
				return UNKNOWN_UTILITY_HANDLE;
			}
			Match match = Regex.Match(resource, @"^PXI(\d+)::BACKPLANE::INSTR$", RegexOptions.IgnoreCase);
			if (!match.Success || !short.TryParse(match.Groups[1].Value, out chassisNumber))
			{
				return ERROR_NOT_A_BACKPLANE;
			}
			return 0;
		}

		public static int KtPxiCErrors(int errorType, out uint handle)
		{
			handle = Register(errorType);
			return 0;
		}

		public static void KtPxiCErrors_Close(uint handle)
		{
			Release(handle);
		}

		public static int MapStatusCodeToString(uint handle, int statusCode, ref string text)
		{
			string known;
			if (!statusTexts.TryGetValue(statusCode, out known))
			{
				return (int)StatusCodeType.PXIC_STATUS_UNKNOWN_STATUS;
			}
			text = known;
			return (int)StatusCodeType.PXIC_STATUS_FROM_CHASSIS;
		}
		#endregion

		#region Chassis data from pxisys.ini
		private static Dictionary<string, string> LoadChassis(int chassisNumber)
		{
			string path = Environment.GetEnvironmentVariable("PXISYS_INI");
			if (string.IsNullOrEmpty(path))
			{
				path = Path.Combine(Path.GetDirectoryName(typeof(FuncWrapper).Assembly.Location), "pxisys.ini");
			}
			if (!File.Exists(path))
			{
				return null;
			}
			Dictionary<string, string> section = null;
			bool inSection = false;
			foreach (string rawLine in File.ReadAllLines(path))
			{
				string line = rawLine.Trim();
				int equals = line.IndexOf('=');
				if (line.StartsWith("["))
				{
					inSection = string.Equals(line, "[Chassis" + chassisNumber + "]", StringComparison.OrdinalIgnoreCase);
					section = inSection && section == null ? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) : section;
				}
				else if (inSection && equals > 0 && !line.StartsWith(";"))
				{
					section[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
				}
			}
			return section;
		}

		private static int ReadKey(Dictionary<string, string> data, string key, out string value)
		{
			value = null;
			if (data == null)
			{
				return ERROR_INVALID_PARAMETER;
			}
			return data.TryGetValue(key, out value) ? 0 : ERROR_NOT_DESCRIBED;
		}

		private static Dictionary<string, string> DataOf(uint handle)
		{
			object data;
			handles.TryGetValue(handle, out data);
			return data as Dictionary<string, string>;
		}

		private static int[] ParseList(string text)
		{
			return text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(item => int.Parse(item.Trim())).ToArray();
		}

		private static int ReadSegments(Dictionary<string, string> data, out int[] segments)
		{
			string text;
			int result = ReadKey(data, "TriggerSegments", out text);
			segments = result == 0 ? ParseList(text) : new int[0];
			return result;
		}

		private static int ReadSlots(uint handle, int segment, out int[] slots)
		{
			string text;
			int result = ReadKey(DataOf(handle), "TriggerSegment" + segment + "Slots", out text);
			slots = result == 0 ? ParseList(text) : new int[0];
			return result == 0 && slots.Length == 0 ? ERROR_NOT_DESCRIBED : result;
		}

		private static int LineCount(Dictionary<string, string> data)
		{
			return ChassisTypeOf(data) == (int)ChassisType.KT_AXIE_CHASSIS
				? DiscoveredChassisDataFromIniFile_GetAXIeTriggerLine()
				: DiscoveredChassisDataFromIniFile_GetTriggerLineCount();
		}

		private static int ChassisTypeOf(Dictionary<string, string> data)
		{
			string type;
			ReadKey(data, "Type", out type);
			if (string.Equals(type, "PXI", StringComparison.OrdinalIgnoreCase))
			{
				return (int)ChassisType.KT_PXI_CHASSIS;
			}
			return string.Equals(type, "AXIe", StringComparison.OrdinalIgnoreCase) ? (int)ChassisType.KT_AXIE_CHASSIS : -1;
		}

		public static int DiscoveredChassisDataFromIniFile_Init(short chassisNumber, out uint handle)
		{
			Dictionary<string, string> data = LoadChassis(chassisNumber);
			handle = data == null ? 0 : Register(data);
			return data == null ? ERROR_NOT_DESCRIBED : 0;
		}

		public static void DiscoveredChassisDataFromIniFile_Cleanup(uint handle)
		{
			Release(handle);
		}

		public static int DiscoveredChassisDataFromIniFile_GetChassisType(uint handle)
		{
			return ChassisTypeOf(DataOf(handle));
		}

		public static int DiscoveredChassisDataFromIniFile_ChassisTriggerBridgeClassification(uint handle)
		{
			int[] segments;
			return ReadSegments(DataOf(handle), out segments);
		}

		public static int DiscoveredChassisDataFromIniFile_GetVendorName(uint handle, out string vendor)
		{
			return ReadKey(DataOf(handle), "Vendor", out vendor);
		}

		public static int DiscoveredChassisDataFromIniFile_GetModelName(uint handle, out string model)
		{
			return ReadKey(DataOf(handle), "Model", out model);
		}

		public static int DiscoveredChassisDataFromIniFile_GetSerialNumber(uint handle, out string serialNumber)
		{
			return ReadKey(DataOf(handle), "SerialNumber", out serialNumber);
		}

		public static int DiscoveredChassisDataFromIniFile_GetTrigMgrDllPathName(uint handle, out string path)
		{
			return ReadKey(DataOf(handle), "TriggerManager", out path);
		}

		public static int DiscoveredChassisDataFromIniFile_GetTrigSegmentsList(uint handle, out int[] segments)
		{
			return ReadSegments(DataOf(handle), out segments);
		}

		public static int DiscoveredChassisDataFromIniFile_GetNumberOfTrigSegments(uint handle)
		{
			int[] segments;
			return DiscoveredChassisDataFromIniFile_GetTrigSegmentsList(handle, out segments) == 0 ? segments.Length : -1;
		}

		public static int DiscoveredChassisDataFromIniFile_GetMinSlotNumber(uint handle, int segment, out int slot)
		{
			int[] slots;
			int result = ReadSlots(handle, segment, out slots);
			slot = result == 0 ? slots.Min() : -1;
			return result;
		}

		public static int DiscoveredChassisDataFromIniFile_GetMaxSlotNumber(uint handle, int segment, out int slot)
		{
			int[] slots;
			int result = ReadSlots(handle, segment, out slots);
			slot = result == 0 ? slots.Max() : -1;
			return result;
		}

		public static int DiscoveredChassisDataFromIniFile_GetNumberOfSlotsConnectedToTrigBus(uint handle, int segment, out int count)
		{
			int[] slots;
			int result = ReadSlots(handle, segment, out slots);
			count = slots.Length;
			return result;
		}

		public static int DiscoveredChassisDataFromIniFile_GetSlotsConnected(uint handle, int segment, out int[] slots)
		{
			return ReadSlots(handle, segment, out slots);
		}
		#endregion

		#region Trigger manager
		public static int Pxi9Wrapper_Init(string triggerManagerPath, out uint handle)
		{
			handle = string.IsNullOrEmpty(triggerManagerPath) ? 0 : Register(triggerManagerPath);
			return handle == 0 ? ERROR_INVALID_PARAMETER : 0;
		}

		public static int Pxi9Wrapper_MissingFnCount(uint handle)
		{
			return handles.ContainsKey(handle) ? 0 : -1;
		}

		public static void Pxi9Wrapper_Cleanup(uint handle)
		{
			Release(handle);
		}

		public static int Pxi9Wrapper_OpenChassis(uint handle, int chassis, string clientLabel, ref int session)
		{
			Dictionary<string, string> data = LoadChassis(chassis);
			if (string.IsNullOrEmpty(clientLabel) || data == null)
			{
				return ERROR_INVALID_PARAMETER;
			}
			sessions.Add(++lastSession, new ManagerSession { Chassis = chassis, Label = clientLabel, Data = data });
			session = lastSession;
			return 0;
		}

		public static int Pxi9Wrapper_CloseChassis(uint handle, int session)
		{
			return sessions.Remove(session) ? 0 : ERROR_DISCONNECTED;
		}

		private static int FindLine(int session, int busSegment, int triggerLine, out ManagerSession owner, out HeldLine held)
		{
			held = null;
			int[] segments;
			if (!sessions.TryGetValue(session, out owner))
			{
				return ERROR_DISCONNECTED;
			}
			ReadSegments(owner.Data, out segments);
			if (!segments.Contains(busSegment) || triggerLine < 0 || triggerLine >= LineCount(owner.Data))
			{
				return ERROR_INVALID_PARAMETER;
			}
			heldLines.TryGetValue((owner.Chassis, busSegment, triggerLine), out held);
			return 0;
		}

		public static int Pxi9Wrapper_SetReservation(uint handle, int session, int busSegment, int triggerLine, int reserve)
		{
			ManagerSession owner;
			HeldLine held;
			int result = FindLine(session, busSegment, triggerLine, out owner, out held);
			if (result != 0 || (reserve != 0 && reserve != 1))
			{
				return result != 0 ? result : ERROR_INVALID_PARAMETER;
			}
			if (held != null && held.Label != owner.Label)
			{
				return ERROR_INVALID_CLIENT;
			}
			if (reserve == 1)
			{
				if (held != null)
				{
					return ERROR_LINE_ALREADY_RESERVED;
				}
				heldLines.Add((owner.Chassis, busSegment, triggerLine), new HeldLine { Label = owner.Label });
				return 0;
			}
			if (held == null)
			{
				return ERROR_LINE_NOT_RESERVED;
			}
			if (held.FromBus != 0)
			{
				return ERROR_CONFLICTING_ROUTE;
			}
			heldLines.Remove((owner.Chassis, busSegment, triggerLine));
			return 0;
		}

		public static int Pxi9Wrapper_SetReservationMultiple(uint handle, int session, int count, int[] busSegments, int[] triggerLines, out int indexOfFailure)
		{
			for (int i = 0; i < count; i++)
			{
				int result = Pxi9Wrapper_SetReservation(handle, session, busSegments[i], triggerLines[i], 1);
				if (result != 0)
				{
					for (int made = 0; made < i; made++)
					{
						Pxi9Wrapper_SetReservation(handle, session, busSegments[made], triggerLines[made], 0);
					}
					indexOfFailure = i;
					return result;
				}
			}
			indexOfFailure = -1;
			return 0;
		}

		public static int Pxi9Wrapper_SetRoute(uint handle, int session, int sourceBusSegment, int sourceTriggerLine, int destinationBusSegment, int destinationTriggerLine)
		{
			ManagerSession owner;
			HeldLine source, destination = null;
			int result = FindLine(session, sourceBusSegment, sourceTriggerLine, out owner, out source);
			if (result == 0)
			{
				result = FindLine(session, destinationBusSegment, destinationTriggerLine, out owner, out destination);
			}
			if (result != 0)
			{
				return result;
			}
			if (sourceTriggerLine != destinationTriggerLine || Math.Abs(sourceBusSegment - destinationBusSegment) != 1)
			{
				return ERROR_UNSUPPORTED;
			}
			if (source == null || destination == null)
			{
				return ERROR_LINE_NOT_RESERVED;
			}
			if (source.Label != owner.Label || destination.Label != owner.Label)
			{
				return ERROR_INVALID_CLIENT;
			}
			if (destination.FromBus != 0)
			{
				return ERROR_CONFLICTING_ROUTE;
			}
			destination.FromBus = sourceBusSegment;
			return 0;
		}

		public static int Pxi9Wrapper_ClearRoute(uint handle, int session, int busSegment, int triggerLine)
		{
			ManagerSession owner;
			HeldLine held;
			int result = FindLine(session, busSegment, triggerLine, out owner, out held);
			if (result != 0)
			{
				return result;
			}
			if (held != null && held.Label != owner.Label)
			{
				return ERROR_INVALID_CLIENT;
			}
			if (held == null || held.FromBus == 0)
			{
				return ERROR_INVALID_PARAMETER;
			}
			held.FromBus = 0;
			return 0;
		}

		public static int Pxi9Wrapper_ClearAllRoutesAndReservations(uint handle, int session)
		{
			ManagerSession owner;
			if (!sessions.TryGetValue(session, out owner))
			{
				return ERROR_DISCONNECTED;
			}
			foreach (var key in heldLines.Where(entry => entry.Key.Item1 == owner.Chassis && entry.Value.Label == owner.Label).Select(entry => entry.Key).ToList())
			{
				heldLines.Remove(key);
			}
			return 0;
		}

		public static int Pxi9Wrapper_GetLineInformation(uint handle, int session, int busSegment, int triggerLine,
			out int lineType, out int fromBusSegment, out int lastBusSegment, out string clientLabel)
		{
			ManagerSession owner;
			HeldLine held;
			int result = FindLine(session, busSegment, triggerLine, out owner, out held);
			lineType = held == null ? 0 : (held.FromBus == 0 ? 1 : 2);
			fromBusSegment = held == null ? 0 : held.FromBus;
			lastBusSegment = -1;
			clientLabel = held == null ? string.Empty : held.Label;
			return result;
		}
		#endregion
	}
}
