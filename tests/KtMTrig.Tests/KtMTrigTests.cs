using System;
using Keysight.KtMTrig;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Keysight.KtMTrig.Tests
{
	public class KtMTrigTests
	{
		private const string Chassis = "PXI1::BACKPLANE::INSTR";
		private const string SimulatedOptions = "Simulate=true, DriverSetup=Model=M9019A";
		private const string DefaultClient = "KtIviTriggerDriver_DefaultClient";

		public KtMTrigTests()
		{
			// The trigger manager's lines outlive sessions, so every test starts from a free chassis.
			using (KtMTrig admin = new KtMTrig(Chassis, false, false, string.Empty))
			{
				admin.System.Administration.ClearAllRoutesAndReservationsAllClients();
			}
		}

		private static KtMTrig Open(bool simulated, string driverSetup = "")
		{
			if (simulated)
			{
				return new KtMTrig(Chassis, false, false, SimulatedOptions + (driverSetup == string.Empty ? string.Empty : ", " + driverSetup));
			}
			return new KtMTrig(Chassis, false, false, driverSetup == string.Empty ? string.Empty : "DriverSetup=" + driverSetup);
		}

		#region Mended slips
		[Theory]
		[InlineData(true, 1)]
		[InlineData(false, 3)]
		public void SegmentCountIsOneSimulatedAndTheChassisSegmentsOnAChassis(bool simulated, int expected)
		{
			using (KtMTrig driver = Open(simulated))
			{
				Assert.Equal(expected, driver.System.SegmentCount);
			}
		}

		[Fact]
		public void OptionsAheadOfSimulateAreAllKept()
		{
			using (KtMTrig driver = new KtMTrig(Chassis, false, false, "Cache=false, RangeCheck=false, Simulate=true, DriverSetup=Model=M9019A"))
			{
				Assert.False(driver.DriverOperation.Cache);
				Assert.False(driver.DriverOperation.RangeCheck);
				Assert.True(driver.DriverOperation.Simulate);
			}
		}
		#endregion

		#region Routes between slots
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void SetTriggerPathBetweenSlotsHoldsTheLineOnEverySegmentOfThePath(bool simulated)
		{
			using (KtMTrig driver = Open(simulated))
			{
				int line = driver.SetTriggerPathBetweenSlots(2, new[] { 8, 14 }, 3);

				Assert.Equal(3, line);
				for (int busSegment = 1; busSegment <= 3; busSegment++)
				{
					Assert.Equal(DefaultClient, driver.System.QueryReservationOwner(busSegment, line));
				}
			}
		}
		#endregion
	}
}
