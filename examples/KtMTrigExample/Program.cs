/*
 * Opens the trigger driver on a chassis backplane resource, simulated by default, and prints
 * identity and segment-1 slot data. It then routes a trigger from slot 2 to slots 8 and 14 and
 * prints the reservation owner of the line used on segments 1 to 3. Finally it clears that path
 * and prints the owners again.
 */
using System;
using Keysight.KtMTrig;

namespace KtMTrigExample
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			// Command-line arguments, when given, replace the resource name and then the option
			// string, in that order.
			string resourceName = args.Length > 0 ? args[0] : "PXI1::BACKPLANE::INSTR";
			string options = args.Length > 1 ? args[1] : "Simulate=true, DriverSetup=Model=M9019A";
			try
			{
				using (KtMTrig driver = new KtMTrig(resourceName, false, false, options))
				{
					Console.WriteLine("Manufacturer:      {0}", driver.Identity.InstrumentManufacturer);
					Console.WriteLine("Model:             {0}", driver.Identity.InstrumentModel);
					Console.WriteLine("Serial number:     {0}", driver.System.SerialNumber);
					Console.WriteLine("Firmware revision: {0}", driver.Identity.InstrumentFirmwareRevision);
					Console.WriteLine("Segment count:     {0}", driver.System.SegmentCount);
					Console.WriteLine("Segment 1 slots:   {0} to {1}", driver.System.QueryLowSlotOfBusSegment(1), driver.System.QueryHighSlotOfBusSegment(1));

					// The line actually used comes back as the result and is reused for clearing
					// the path and for both owner printouts.
					int triggerLine = driver.SetTriggerPathBetweenSlots(2, new[] { 8, 14 }, 0);
					Console.WriteLine("Routed slot 2 to slots 8 and 14 on trigger line {0}", triggerLine);
					PrintOwners(driver, triggerLine);

					driver.ClearTriggerPathBetweenSlots(2, new[] { 8, 14 }, triggerLine);
					Console.WriteLine("Cleared the path");
					PrintOwners(driver, triggerLine);

					driver.Close();
				}
				return 0;
			}
			catch (KtMTrigException e)
			{
				Console.WriteLine("Error: {0}", e.Message);
				// Only KtMTrigException becomes exit code 1; any other exception leaves Main
				// uncaught.
				return 1;
			}
		}

		private static void PrintOwners(KtMTrig driver, int triggerLine)
		{
			for (int busSegment = 1; busSegment <= 3; busSegment++)
			{
				string owner = driver.System.QueryReservationOwner(busSegment, triggerLine);
				Console.WriteLine("  segment {0}, line {1}: {2}", busSegment, triggerLine, owner == string.Empty ? "(free)" : owner);
			}
		}
	}
}
