// Stand-in for the IVI.NET shared types (Ivi.Driver), which no package registry serves:
// only the interfaces and types that the driver, its example and its tests use.
using System;

namespace Ivi.Driver
{
	#region Interfaces
	public interface IIviDriver : IDisposable
	{
		IIviDriverOperation DriverOperation { get; }

		IIviDriverIdentity Identity { get; }

		IIviDriverUtility Utility { get; }

		void Close();
	}

	/// <summary>
	/// Lacks the RecordCoercions and InterchangeCheck properties that IVI.NET's IIviDriverOperation
	/// declares.
	/// </summary>
	public interface IIviDriverOperation
	{
		event EventHandler<WarningEventArgs> Warning;

		event EventHandler<CoercionEventArgs> Coercion;

		event EventHandler<InterchangeCheckWarningEventArgs> InterchangeCheckWarning;

		string LogicalName { get; }

		string IOResourceDescriptor { get; }

		bool Cache { get; set; }

		bool QueryInstrumentStatus { get; set; }

		bool RangeCheck { get; set; }

		bool Simulate { get; set; }

		string DriverSetup { get; }

		void ResetInterchangeCheck();

		void InvalidateAllAttributes();
	}

	public interface IIviComponentIdentity
	{
		string Description { get; }

		string Revision { get; }

		string Vendor { get; }
	}

	public interface IIviDriverIdentity : IIviComponentIdentity
	{
		string InstrumentManufacturer { get; }

		string InstrumentModel { get; }

		string InstrumentFirmwareRevision { get; }

		string Identifier { get; }

		int SpecificationMajorVersion { get; }

		int SpecificationMinorVersion { get; }

		string[] GetSupportedInstrumentModels();

		string[] GetGroupCapabilities();
	}

	public interface IIviDriverUtility
	{
		ErrorQueryResult ErrorQuery();

		SelfTestResult SelfTest();

		void Disable();

		void ResetWithDefaults();

		void Reset();

		IIviDriverLock Lock();

		IIviDriverLock Lock(PrecisionTimeSpan maxTime);
	}

	public interface IIviDriverLock : IDisposable
	{
		void Unlock();
	}

	/// <summary>
	/// Declares only PutElements, while the IVI.NET waveform interface also has timing, capacity
	/// and element-reading members.
	/// </summary>
	public interface IWaveform<T>
	{
		void PutElements(T[] data);
	}
	#endregion

	#region Types
	public enum LockType
	{
		AppDomain,
		Machine
	}

	public sealed class PrecisionTimeSpan
	{
		private PrecisionTimeSpan(TimeSpan value)
		{
			this.Value = value;
		}

		internal TimeSpan Value { get; }

		public static PrecisionTimeSpan FromMilliseconds(double milliseconds)
		{
			return new PrecisionTimeSpan(TimeSpan.FromMilliseconds(milliseconds));
		}
	}

	public class Waveform<T> : IWaveform<T>
	{
		public Waveform(PrecisionTimeSpan interval)
		{
			this.Interval = interval;
		}

		internal PrecisionTimeSpan Interval { get; }

		internal T[] Elements { get; private set; } = new T[0];

		public void PutElements(T[] data)
		{
			this.Elements = (T[])data.Clone();
		}
	}

	public class ErrorQueryResult
	{
		public ErrorQueryResult(int code, string message)
		{
			this.Code = code;
			this.Message = message;
		}

		public int Code { get; }

		public string Message { get; }
	}

	public class SelfTestResult
	{
		public SelfTestResult(int code, string message)
		{
			this.Code = code;
			this.Message = message;
		}

		public int Code { get; }

		public string Message { get; }
	}

	/// <summary>
	/// Carries no data here, unlike IVI.NET, where warning event arguments carry a code and text.
	/// </summary>
	public class WarningEventArgs : EventArgs
	{
	}

	public class CoercionEventArgs : EventArgs
	{
	}

	public class InterchangeCheckWarningEventArgs : EventArgs
	{
	}
	#endregion
}
