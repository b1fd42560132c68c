/*
 * Declares the public surface of the trigger driver. The root interface extends the IVI driver
 * interface with two groups: a System group for chassis, segment and reservation-owner queries,
 * and a PXI9 group for raw reservation and route calls addressed by bus segment and trigger line.
 * It also adds slot-level methods that set and clear trigger paths and reservations.
 * Administration, reached through System, clears routes and reservations for a single client or
 * for all clients.
 */
using Ivi.Driver;

namespace Keysight.KtMTrig
{
	#region IKtMTrig
	public interface IKtMTrig : IIviDriver
	{
		IKtMTrigSystem System { get; }

		IKtMTrigPXI9 PXI9 { get; }

		int SetTriggerPathBetweenSlots(int sourceSlot, int[] destinationSlots, int preferredTriggerLine);

		void ClearTriggerPathBetweenSlots(int sourceSlot, int[] destinationSlots, int triggerLine);

		void SetReservation(int busSegment, int triggerLine);

		void ClearReservation(int busSegment, int triggerLine);
	}
	#endregion

	#region IKtMTrigSystem
	public interface IKtMTrigSystem
	{
		string SerialNumber { get; }

		string ClientLabel { get; }

		int SegmentCount { get; }

		IKtMTrigSystemAdministration Administration { get; }

		int QueryHighSlotOfBusSegment(int busSegment);

		int QueryLowSlotOfBusSegment(int busSegment);

		string QueryReservationOwner(int busSegment, int triggerLine);

		void RedefineClientLabel(string clientLabel);
	}
	#endregion

	#region IKtMTrigSystemAdministration
	public interface IKtMTrigSystemAdministration
	{
		void ClearAllRoutesAndReservationsAllClients();

		void ClearAllRoutesAndReservationsSingleClient(string clientLabel);
	}
	#endregion

	#region IKtMTrigPXI9
	public interface IKtMTrigPXI9
	{
		void ClearAllRoutesAndReservations();

		void ClearRoute(int destinationBusSegment, int destinationTriggerLine);

		void SetReservation(int busSegment, int triggerLine, int reserve);

		void SetReservationMultiple(int[] busSegments, int[] triggerLines, out int indexOfFailure);

		void SetRoute(int sourceBusSegment, int sourceTriggerLine, int destinationBusSegment, int destinationTriggerLine);
	}
	#endregion
}
