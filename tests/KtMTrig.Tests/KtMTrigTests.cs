/*
 * Tests a trigger-line manager driver against a simulated session and a live chassis, mostly
 * running each case once per mode through a Theory. Every test opens its own session through Open,
 * reserves lines or builds slot-to-slot paths, and reads the outcome back with
 * QueryReservationOwner. An owner query returns the label of the client holding a segment/line
 * pair, or the empty string when the pair is free. Reservations persist in the chassis between
 * sessions, so Dispose clears every client's state after each test. Parallelization is disabled so
 * that no two tests share that chassis state at the same time.
 */
using System;
using Keysight.KtMTrig;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Keysight.KtMTrig.Tests
{
	public class KtMTrigTests : IDisposable
	{
		private const string Chassis = "PXI1::BACKPLANE::INSTR";
		private const string SimulatedOptions = "Simulate=true, DriverSetup=Model=M9019A";
		private const string DefaultClient = "KtIviTriggerDriver_DefaultClient";

		/// <summary>
		/// xUnit builds a new instance for each test and calls Dispose after it, so this runs once
		/// per test. It opens a non-simulated session, so it clears the chassis even after a
		/// simulated test.
		/// </summary>
		public void Dispose()
		{
			// The trigger manager's lines outlive sessions, so each test leaves the chassis free.
			using (KtMTrig admin = new KtMTrig(Chassis, false, false, string.Empty))
			{
				admin.System.Administration.ClearAllRoutesAndReservationsAllClients();
			}
		}

		/// <summary>
		/// Builds the options string for a simulated or a live session. For example, driverSetup
		/// "ClientLabel=bench" gives "Simulate=true, DriverSetup=Model=M9019A, ClientLabel=bench"
		/// when simulated and "DriverSetup=ClientLabel=bench" when live. An empty driverSetup gives
		/// SimulatedOptions alone, or an empty options string.
		/// </summary>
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
				// A simulated session reports one bus segment and the live chassis reports three.
				// The later path tests rely on those three segments.
				Assert.Equal(expected, driver.System.SegmentCount);
			}
		}

		[Fact]
		public void OptionsAheadOfSimulateAreAllKept()
		{
			// Cache and RangeCheck come before Simulate in the string, and both must still read
			// false.
			using (KtMTrig driver = new KtMTrig(Chassis, false, false, "Cache=false, RangeCheck=false, Simulate=true, DriverSetup=Model=M9019A"))
			{
				Assert.False(driver.DriverOperation.Cache);
				Assert.False(driver.DriverOperation.RangeCheck);
				Assert.True(driver.DriverOperation.Simulate);
			}
		}
		#endregion

		#region Sessions
		[Theory]
		[InlineData(true, "Sim2.9.0")]
		[InlineData(false, "A.99.99")]
		public void OpeningASessionReportsTheInstrumentIdentity(bool simulated, string firmwareRevision)
		{
			using (KtMTrig driver = Open(simulated))
			{
				Assert.Equal("Keysight Technologies", driver.Identity.InstrumentManufacturer);
				Assert.Equal("M9019A", driver.Identity.InstrumentModel);
				// The firmware revision is the only identity value that differs between the two
				// modes.
				Assert.Equal(firmwareRevision, driver.Identity.InstrumentFirmwareRevision);
				Assert.Equal(simulated, driver.DriverOperation.Simulate);
			}
		}

		[Fact]
		public void DriverOperationAndIdentityAnswerFromTheOptionsAndTheAssembly()
		{
			// Opens a live session, so the DriverSetup property has to return only the text after
			// "DriverSetup=".
			using (KtMTrig driver = new KtMTrig(Chassis, false, false, "Cache=false, RangeCheck=false, QueryInstrStatus=true, DriverSetup=Model=M9019A"))
			{
				Assert.False(driver.DriverOperation.Cache);
				Assert.False(driver.DriverOperation.RangeCheck);
				Assert.True(driver.DriverOperation.QueryInstrumentStatus);
				Assert.Equal("Model=M9019A", driver.DriverOperation.DriverSetup);
				Assert.Equal(Chassis, driver.DriverOperation.IOResourceDescriptor);
				Assert.Equal("KtMTrig", driver.Identity.Identifier);
				Assert.Equal("Keysight Technologies", driver.Identity.Vendor);
				Assert.Equal("2.9.0", driver.Identity.Revision);
				Assert.Equal(new[] { "M9019A" }, driver.Identity.GetSupportedInstrumentModels());
			}
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void ResetAndResetWithDefaultsFreeThisClientsLines(bool simulated)
		{
			using (KtMTrig driver = Open(simulated))
			{
				driver.SetReservation(1, 2);
				driver.Utility.Reset();
				Assert.Equal(string.Empty, driver.System.QueryReservationOwner(1, 2));

				driver.SetReservation(1, 2);
				driver.Utility.ResetWithDefaults();
				Assert.Equal(string.Empty, driver.System.QueryReservationOwner(1, 2));

				// Code 0 from ErrorQuery and SelfTest is taken as success.
				Assert.Equal(0, driver.Utility.ErrorQuery().Code);
				Assert.Equal(0, driver.Utility.SelfTest().Code);
			}
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void CallsAfterCloseAreRefused(bool simulated)
		{
			// The session is closed without a using block, so nothing else closes it again.
			KtMTrig driver = Open(simulated);
			driver.Close();

			// After Close, methods, property getters and a second Close all throw
			// ObjectDisposedException.
			Assert.Throws<ObjectDisposedException>(() => driver.SetReservation(1, 0));
			Assert.Throws<ObjectDisposedException>(() => driver.System);
			Assert.Throws<ObjectDisposedException>(() => driver.Close());
		}

		[Theory]
		[InlineData("PXI1::10::INSTR", "Expected a BACKPLANE Address")]
		[InlineData("PXI9::BACKPLANE::INSTR", "DiscoveredChassisDataFromIniFile")]
		[InlineData("", "ResourceDescriptor is empty")]
		public void ResourcesOtherThanADescribedBackplaneAreRefused(string resourceName, string reason)
		{
			// The three refusals are a slot address in place of BACKPLANE, a chassis number with
			// no described chassis data, and an empty descriptor. Each message names its reason.
			KtMTrigException refused = Assert.Throws<KtMTrigException>(() => new KtMTrig(resourceName, false, false, string.Empty));

			Assert.Contains(reason, refused.Message);
		}

		[Fact]
		public void AModelOtherThanTheChassisModelIsRefused()
		{
			// On a live session the requested model is checked against the chassis, and the
			// message shows both, actual first.
			KtMTrigException refused = Assert.Throws<KtMTrigException>(() => Open(false, "Model=M9018A"));

			Assert.Contains("M9019A != M9018A", refused.Message);
		}
		#endregion

		#region Chassis layout and client labels
		[Theory]
		[InlineData(true, 1, 4, "SIM2345678")]
		[InlineData(false, 7, 12, "MY00001234")]
		public void LayoutQueriesAnswerTheSlotsOfASegmentAndTheSerialNumber(bool simulated, int lowSlot, int highSlot, string serialNumber)
		{
			using (KtMTrig driver = Open(simulated))
			{
				// Segment 2 covers slots 1–4 when simulated and slots 7–12 on the chassis.
				Assert.Equal(lowSlot, driver.System.QueryLowSlotOfBusSegment(2));
				Assert.Equal(highSlot, driver.System.QueryHighSlotOfBusSegment(2));
				Assert.Equal(serialNumber, driver.System.SerialNumber);
			}
		}

		[Fact]
		public void QueryReservationOwnerNamesTheLabelHoldingTheLine()
		{
			// Two sessions in one process see the same reservations. The observer keeps the
			// default label, yet it reports the holder's label "bench" for a held line and an
			// empty string for a free one.
			using (KtMTrig holder = Open(false, "ClientLabel=bench"))
			using (KtMTrig observer = Open(false))
			{
				holder.SetReservation(3, 6);

				Assert.Equal("bench", observer.System.QueryReservationOwner(3, 6));
				Assert.Equal(string.Empty, observer.System.QueryReservationOwner(3, 7));
			}
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void ClientLabelComesFromDriverSetupAndRedefineChangesWhoHoldsNewLines(bool simulated)
		{
			using (KtMTrig driver = Open(simulated, "ClientLabel=bench"))
			{
				Assert.Equal("bench", driver.System.ClientLabel);
				driver.SetReservation(1, 1);

				driver.System.RedefineClientLabel("rack");
				driver.SetReservation(1, 2);

				Assert.Equal("rack", driver.System.ClientLabel);
				Assert.Equal("bench", driver.System.QueryReservationOwner(1, 1));
				Assert.Equal("rack", driver.System.QueryReservationOwner(1, 2));
			}
		}

		[Fact]
		public void ClientLabelsThatAreEmptyLongOrHoldSeparatorsAreRefused()
		{
			// A label containing '=' is refused while the session is being opened.
			Assert.Throws<KtMTrigException>(() => Open(true, "ClientLabel=a=b"));
			using (KtMTrig driver = Open(true))
			{
				// Empty labels, labels containing a comma and 256-character labels are refused by
				// RedefineClientLabel. The single-client clear applies the same label check.
				Assert.Throws<KtMTrigException>(() => driver.System.RedefineClientLabel(string.Empty));
				Assert.Throws<KtMTrigException>(() => driver.System.RedefineClientLabel("a,b"));
				Assert.Throws<KtMTrigException>(() => driver.System.RedefineClientLabel(new string('x', 256)));
				Assert.Throws<KtMTrigException>(() => driver.System.Administration.ClearAllRoutesAndReservationsSingleClient("a=b"));
				// None of the refused renames changed the label, so it is still the default.
				Assert.Equal(DefaultClient, driver.System.ClientLabel);
			}
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void AdministrationClearsOneClientOrEveryClient(bool simulated)
		{
			using (KtMTrig driver = Open(simulated))
			{
				driver.SetReservation(1, 1);
				driver.System.RedefineClientLabel("beta");
				driver.SetReservation(1, 2);
				driver.System.RedefineClientLabel("gamma");
				driver.SetReservation(1, 3);

				// The single-client clear frees only the "beta" line. The all-clients clear then
				// frees everything, but it leaves the session's current label as "gamma".
				driver.System.Administration.ClearAllRoutesAndReservationsSingleClient("beta");
				Assert.Equal(DefaultClient, driver.System.QueryReservationOwner(1, 1));
				Assert.Equal(string.Empty, driver.System.QueryReservationOwner(1, 2));
				Assert.Equal("gamma", driver.System.QueryReservationOwner(1, 3));

				driver.System.Administration.ClearAllRoutesAndReservationsAllClients();
				Assert.Equal(string.Empty, driver.System.QueryReservationOwner(1, 1));
				Assert.Equal(string.Empty, driver.System.QueryReservationOwner(1, 3));
				Assert.Equal("gamma", driver.System.ClientLabel);
			}
		}
		#endregion

		#region Reservations
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void SetReservationHoldsALineAndClearReservationFreesIt(bool simulated)
		{
			using (KtMTrig driver = Open(simulated))
			{
				// A new session holds lines under the default client label.
				driver.SetReservation(2, 5);
				Assert.Equal(DefaultClient, driver.System.QueryReservationOwner(2, 5));

				driver.ClearReservation(2, 5);
				Assert.Equal(string.Empty, driver.System.QueryReservationOwner(2, 5));
			}
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void SegmentsAndLinesOutOfRangeAreRefused(bool simulated)
		{
			using (KtMTrig driver = Open(simulated))
			{
				Assert.Throws<KtMTrigException>(() => driver.SetReservation(0, 0));
				Assert.Throws<KtMTrigException>(() => driver.SetReservation(4, 0));
				Assert.Throws<KtMTrigException>(() => driver.SetReservation(1, 8));
				Assert.Throws<KtMTrigException>(() => driver.System.QueryHighSlotOfBusSegment(4));
				Assert.Throws<KtMTrigException>(() => driver.PXI9.SetReservation(1, 0, 2));
			}
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void ALineHeldByThisOrAnotherClientIsRefused(bool simulated)
		{
			using (KtMTrig driver = Open(simulated))
			{
				// Reserving a line twice under the same label gives "already reserved".
				driver.SetReservation(1, 4);
				Assert.Contains("already reserved", Assert.Throws<KtMTrigException>(() => driver.SetReservation(1, 4)).Message);

				// After the rename, both reserving and clearing the line are refused as another
				// client's, and the original owner remains.
				driver.System.RedefineClientLabel("other");
				Assert.Contains("another client", Assert.Throws<KtMTrigException>(() => driver.SetReservation(1, 4)).Message);
				Assert.Contains("another client", Assert.Throws<KtMTrigException>(() => driver.ClearReservation(1, 4)).Message);
				Assert.Equal(DefaultClient, driver.System.QueryReservationOwner(1, 4));
			}
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void Pxi9CallsReserveRouteAndClear(bool simulated)
		{
			using (KtMTrig driver = Open(simulated))
			{
				int indexOfFailure;
				driver.PXI9.SetReservationMultiple(new[] { 1, 2 }, new[] { 4, 4 }, out indexOfFailure);
				Assert.Equal(-1, indexOfFailure);
				driver.PXI9.SetRoute(1, 4, 2, 4);
				Assert.Equal(DefaultClient, driver.System.QueryReservationOwner(2, 4));

				// The route must be cleared first, and then action 0 releases the reservation.
				driver.PXI9.ClearRoute(2, 4);
				driver.PXI9.SetReservation(2, 4, 0);
				Assert.Equal(string.Empty, driver.System.QueryReservationOwner(2, 4));

				driver.PXI9.SetReservation(1, 6, 1);
				Assert.Equal(DefaultClient, driver.System.QueryReservationOwner(1, 6));
				driver.PXI9.ClearAllRoutesAndReservations();
				Assert.Equal(string.Empty, driver.System.QueryReservationOwner(1, 6));
				Assert.Equal(string.Empty, driver.System.QueryReservationOwner(1, 4));
			}
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void SetReservationMultipleHoldsAllLinesOrNone(bool simulated)
		{
			using (KtMTrig driver = Open(simulated))
			{
				driver.SetReservation(1, 3);
				int indexOfFailure = 0;

				Assert.Throws<KtMTrigException>(() => driver.PXI9.SetReservationMultiple(new[] { 1, 1 }, new[] { 2, 3 }, out indexOfFailure));
				Assert.Equal(1, indexOfFailure);
				Assert.Equal(string.Empty, driver.System.QueryReservationOwner(1, 2));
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
				Assert.NotEqual(line, driver.SetTriggerPathBetweenSlots(3, new[] { 9, 15 }, 3));
			}
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void ClearTriggerPathBetweenSlotsFreesTheLineOnEverySegment(bool simulated)
		{
			using (KtMTrig driver = Open(simulated))
			{
				// Any line the path gets is cleared by passing the same source, destinations and
				// that returned line.
				int line = driver.SetTriggerPathBetweenSlots(2, new[] { 8, 14 }, 0);

				driver.ClearTriggerPathBetweenSlots(2, new[] { 8, 14 }, line);

				for (int busSegment = 1; busSegment <= 3; busSegment++)
				{
					Assert.Equal(string.Empty, driver.System.QueryReservationOwner(busSegment, line));
				}
			}
		}

		/// <summary>
		/// heldSegments lists, as digits, the segments a path must hold. For example, in (8, 1, 3,
		/// "12") source slot 8 is in segment 2 (slots 7–12), so segments 1 and 2 are held and
		/// segment 3 stays free. Source order does not matter, since 14→{2,8} and 8→{2,14} both
		/// hold "123".
		/// </summary>
		[Theory]
		[InlineData(14, 2, 8, "123")]
		[InlineData(8, 2, 14, "123")]
		[InlineData(2, 15, 14, "123")]
		[InlineData(8, 1, 3, "12")]
		[InlineData(2, 3, 4, "1")]
		public void APathFromAnySegmentHoldsTheSegmentsBetweenItsSlotsOnAChassis(int sourceSlot, int firstSlot, int secondSlot, string heldSegments)
		{
			using (KtMTrig driver = Open(false))
			{
				int line = driver.SetTriggerPathBetweenSlots(sourceSlot, new[] { firstSlot, secondSlot }, 1);
				for (int busSegment = 1; busSegment <= 3; busSegment++)
				{
					// The digit test is busSegment.ToString() inside heldSegments; it works
					// because segment numbers are single digits.
					Assert.Equal(heldSegments.Contains(busSegment.ToString()) ? DefaultClient : string.Empty, driver.System.QueryReservationOwner(busSegment, line));
				}

				driver.ClearTriggerPathBetweenSlots(sourceSlot, new[] { firstSlot, secondSlot }, line);
				for (int busSegment = 1; busSegment <= 3; busSegment++)
				{
					Assert.Equal(string.Empty, driver.System.QueryReservationOwner(busSegment, line));
				}
			}
		}

		[Fact]
		public void ClearingAPathKeepsTheSegmentsAnotherPathRoutesFrom()
		{
			using (KtMTrig driver = Open(false))
			{
				// Path 8→14 holds segments 2 and 3. Path 2→8 with that line as its preference
				// reuses it and adds segment 1.
				int line = driver.SetTriggerPathBetweenSlots(8, new[] { 14 }, 0);
				Assert.Equal(line, driver.SetTriggerPathBetweenSlots(2, new[] { 8 }, line));

				// Clearing the second path frees only segment 1, which no other path uses.
				// Segments 2 and 3 stay held for the first path.
				driver.ClearTriggerPathBetweenSlots(2, new[] { 8 }, line);

				Assert.Equal(string.Empty, driver.System.QueryReservationOwner(1, line));
				Assert.Equal(DefaultClient, driver.System.QueryReservationOwner(2, line));
				Assert.Equal(DefaultClient, driver.System.QueryReservationOwner(3, line));
			}
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void PathsWithTheSourceAmongTheDestinationsOrPastTheLastSlotAreRefused(bool simulated)
		{
			using (KtMTrig driver = Open(simulated))
			{
				Assert.Throws<KtMTrigException>(() => driver.SetTriggerPathBetweenSlots(2, new[] { 2, 8 }, 0));
				Assert.Contains("beyond the maximum slot", Assert.Throws<KtMTrigException>(() => driver.SetTriggerPathBetweenSlots(2, new[] { 19 }, 0)).Message);
				Assert.Contains("beyond the maximum slot", Assert.Throws<KtMTrigException>(() => driver.SetTriggerPathBetweenSlots(19, new[] { 2 }, 0)).Message);
				Assert.Equal(string.Empty, driver.System.QueryReservationOwner(1, 0));
			}
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void APathIsRefusedWhenAnotherClientHoldsEveryLine(bool simulated)
		{
			using (KtMTrig driver = Open(simulated))
			{
				// The "other" label takes all eight lines of segment 1, and then the session
				// switches back to the default label. A path from slot 2 needs segment 1, so no
				// line is free; Dispose then clears the "other" reservations.
				driver.System.RedefineClientLabel("other");
				for (int line = 0; line < 8; line++)
				{
					driver.SetReservation(1, line);
				}
				driver.System.RedefineClientLabel(DefaultClient);

				KtMTrigException refused = Assert.Throws<KtMTrigException>(() => driver.SetTriggerPathBetweenSlots(2, new[] { 8 }, 0));
				Assert.Contains("Insufficient trigger resources", refused.Message);
			}
		}

		[Theory]
		[InlineData(true, "has not reserved")]
		[InlineData(false, "trigger path was not found")]
		public void ClearingAPathThatDoesNotExistIsRefused(bool simulated, string reason)
		{
			using (KtMTrig driver = Open(simulated))
			{
				KtMTrigException refused = Assert.Throws<KtMTrigException>(() => driver.ClearTriggerPathBetweenSlots(2, new[] { 8 }, 0));

				Assert.Contains(reason, refused.Message);
			}
		}

		[Fact]
		public void AnAxieChassisRefusesSlotPathsAndRoutesButReservesItsTwelveLines()
		{
			using (KtMTrig driver = new KtMTrig("PXI2::BACKPLANE::INSTR", false, false, string.Empty))
			{
				Assert.Contains("not supported by AXIe", Assert.Throws<KtMTrigException>(() => driver.SetTriggerPathBetweenSlots(1, new[] { 2 }, 0)).Message);
				Assert.Contains("not supported by AXIe", Assert.Throws<KtMTrigException>(() => driver.ClearTriggerPathBetweenSlots(1, new[] { 2 }, 0)).Message);
				Assert.Contains("not supported by AXIe", Assert.Throws<KtMTrigException>(() => driver.PXI9.SetRoute(1, 0, 1, 0)).Message);
				Assert.Contains("not supported by AXIe", Assert.Throws<KtMTrigException>(() => driver.PXI9.ClearRoute(1, 0)).Message);

				driver.SetReservation(1, 11);
				Assert.Equal(DefaultClient, driver.System.QueryReservationOwner(1, 11));
				driver.ClearReservation(1, 11);
			}
		}
		#endregion
	}
}
