// Stand-in for the driver framework (MindWorks.Nimbus), which no package registry serves: the Driver
// base class with its option parsing, session, locks and default IVI members, and the markers the driver uses.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Ivi.Driver;

namespace MindWorks.Nimbus
{
	#region Driver
	public abstract class Driver
	{
		private static readonly Dictionary<string, object> sharedLocks = new Dictionary<string, object>();
		private object sessionLock;
		private bool closed;

		protected Driver()
		{
			this.DefaultImplementation = new DefaultImplementation(this);
		}

		protected internal Session Session { get; private set; }

		protected DefaultImplementation DefaultImplementation { get; }

		protected event EventHandler<WarningEventArgs> Warning;

		protected event EventHandler<CoercionEventArgs> Coercion;

		/// <summary>
		/// Ignores idQuery, lockType and the three timeouts in this stub, whereas under the IVI
		/// initialization rules a true idQuery makes the driver check the instrument's identity.
		/// </summary>
		protected void Initialize(string resourceName, bool idQuery, bool reset, string options,
			LockType lockType, string accessKey, int lockTimeout, int ioTimeout, int resetTimeout)
		{
			InitOptions parsed = new InitOptions { RangeCheckEnabled = true, CacheEnabled = true };
			string driverSetup = string.Empty;
			string[] items = options.Split(',');
			for (int i = 0; i < items.Length; i++)
			{
				if (items[i].Trim().Length == 0)
				{
					continue;
				}
				int equals = items[i].IndexOf('=');
				string name = (equals < 0 ? items[i] : items[i].Substring(0, equals)).Trim();
				string value = equals < 0 ? string.Empty : items[i].Substring(equals + 1).Trim();
				switch (name.ToLowerInvariant())
				{
					case "driversetup":
						driverSetup = string.Join(",", items, i, items.Length - i).Substring(equals + 1).Trim();
						i = items.Length;
						break;
					case "rangecheck":
						parsed.RangeCheckEnabled = ParseFlag(name, value);
						break;
					case "cache":
						parsed.CacheEnabled = ParseFlag(name, value);
						break;
					case "queryinstrstatus":
						parsed.QueryInstrumentStatusEnabled = ParseFlag(name, value);
						break;
					case "simulate":
						parsed.SimulationEnabled = ParseFlag(name, value);
						break;
					// Both options are checked for a true or false value and then dropped in this
					// stub, while an IVI driver turns on coercion recording or interchangeability
					// checking when they are set.
					case "recordcoercions":
					case "interchangecheck":
						ParseFlag(name, value);
						break;
					default:
						throw new ArgumentException("Unknown option name '" + name + "'.", "options");
				}
			}

			this.Session = new Session
			{
				ResourceDescriptor = resourceName,
				DriverSetupString = driverSetup,
				InitOptions = parsed,
				OriginalInitOptions = parsed.Clone()
			};
			this.sessionLock = new object();
			if (!string.IsNullOrEmpty(accessKey))
			{
				lock (sharedLocks)
				{
					string key = resourceName + "\n" + accessKey;
					if (!sharedLocks.TryGetValue(key, out this.sessionLock))
					{
						this.sessionLock = new object();
						sharedLocks.Add(key, this.sessionLock);
					}
				}
			}

			foreach (string setting in driverSetup.Split(','))
			{
				int equals = setting.IndexOf('=');
				if (equals < 0)
				{
					continue;
				}
				string name = setting.Substring(0, equals).Trim();
				string value = setting.Substring(equals + 1).Trim();
				if (string.Equals(name, "Model", StringComparison.OrdinalIgnoreCase))
				{
					this.Session.InstrumentModel = value;
				}
				else
				{
					this.ProcessCustomDriverSetupOption(name, value);
				}
			}

			if (!parsed.SimulationEnabled)
			{
				this.InitializeIO();
				this.InitializeIdentification();
			}
			if (reset)
			{
				((IIviDriverUtility)this).Reset();
			}
		}

		private static bool ParseFlag(string name, string value)
		{
			bool flag;
			if (!bool.TryParse(value, out flag))
			{
				throw new ArgumentException("Option '" + name + "' takes true or false, not '" + value + "'.", "options");
			}
			return flag;
		}

		protected IDisposable AcquireLock()
		{
			return this.TakeLock(Timeout.InfiniteTimeSpan);
		}

		internal IIviDriverLock TakeLock(TimeSpan maxTime)
		{
			if (!Monitor.TryEnter(this.sessionLock, maxTime))
			{
				throw new TimeoutException("The session lock could not be taken within " + maxTime + ".");
			}
			return new SessionLock(this.sessionLock);
		}

		protected void CheckDisposed()
		{
			if (this.closed)
			{
				throw new ObjectDisposedException(this.GetType().Name);
			}
		}

		internal void CloseSession()
		{
			this.CloseIO();
			this.closed = true;
		}

		public void Dispose()
		{
			if (!this.closed)
			{
				using (this.AcquireLock())
				{
					this.CloseSession();
				}
			}
			this.CleanupUnmanagedResources();
		}

		public object GetService(Type serviceType)
		{
			return serviceType.IsInstanceOfType(this) ? this : null;
		}

		protected abstract void InitializeIO();

		protected abstract void InitializeIdentification();

		protected abstract void ClearIO();

		protected abstract void PollInstrumentErrors();

		protected abstract void CleanupUnmanagedResources();

		internal abstract void CloseIO();

		internal abstract void ProcessCustomDriverSetupOption(string name, string value);
	}

	internal sealed class SessionLock : IIviDriverLock
	{
		private object heldLock;

		internal SessionLock(object heldLock)
		{
			this.heldLock = heldLock;
		}

		public void Unlock()
		{
			object held = Interlocked.Exchange(ref this.heldLock, null);
			if (held != null)
			{
				Monitor.Exit(held);
			}
		}

		public void Dispose()
		{
			this.Unlock();
		}
	}
	#endregion

	#region Session
	public class Session
	{
		public string ResourceDescriptor { get; set; } = string.Empty;

		public string DriverSetupString { get; set; } = string.Empty;

		public string InstrumentManufacturer { get; set; } = string.Empty;

		public string InstrumentModel { get; set; } = string.Empty;

		public string InstrumentSerialNumber { get; set; } = string.Empty;

		public string InstrumentFirmwareRevision { get; set; } = string.Empty;

		public InitOptions InitOptions { get; internal set; }

		public InitOptions OriginalInitOptions { get; internal set; }
	}

	public class InitOptions
	{
		public bool RangeCheckEnabled { get; set; }

		public bool CacheEnabled { get; set; }

		public bool QueryInstrumentStatusEnabled { get; set; }

		public bool SimulationEnabled { get; set; }

		internal InitOptions Clone()
		{
			return (InitOptions)this.MemberwiseClone();
		}
	}
	#endregion

	#region DefaultImplementation
	public sealed class DefaultImplementation
	{
		internal DefaultImplementation(Driver driver)
		{
			this.Inherent = new InherentImplementation(driver);
		}

		public InherentImplementation Inherent { get; }
	}

	public sealed class InherentImplementation
	{
		private readonly Driver driver;

		internal InherentImplementation(Driver driver)
		{
			this.driver = driver;
		}

		private Assembly DriverAssembly
		{
			get { return this.driver.GetType().Assembly; }
		}

		private InitOptions Options
		{
			get { return this.driver.Session.InitOptions; }
		}

		public IIviDriverOperation DriverOperation
		{
			get { return (IIviDriverOperation)this.driver; }
		}

		public IIviDriverIdentity Identity
		{
			get { return (IIviDriverIdentity)this.driver; }
		}

		public IIviDriverUtility Utility
		{
			get { return (IIviDriverUtility)this.driver; }
		}

		public string LogicalName
		{
			get { return string.Empty; }
		}

		public string IOResourceDescriptor
		{
			get { return this.driver.Session.ResourceDescriptor; }
		}

		public string DriverSetup
		{
			get { return this.driver.Session.DriverSetupString; }
		}

		public bool Cache
		{
			get { return this.Options.CacheEnabled; }
			set { this.Options.CacheEnabled = value; }
		}

		public bool QueryInstrumentStatus
		{
			get { return this.Options.QueryInstrumentStatusEnabled; }
			set { this.Options.QueryInstrumentStatusEnabled = value; }
		}

		public bool RangeCheck
		{
			get { return this.Options.RangeCheckEnabled; }
			set { this.Options.RangeCheckEnabled = value; }
		}

		public bool Simulate
		{
			get { return this.Options.SimulationEnabled; }
			set { this.Options.SimulationEnabled = value; }
		}

		public string Identifier
		{
			get { return this.driver.GetType().Name; }
		}

		public string Vendor
		{
			get { return this.DriverAssembly.GetCustomAttribute<AssemblyCompanyAttribute>().Company; }
		}

		public string Description
		{
			get { return this.DriverAssembly.GetCustomAttribute<AssemblyDescriptionAttribute>().Description; }
		}

		public string Revision
		{
			get { return this.DriverAssembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion; }
		}

		public int SpecificationMajorVersion
		{
			get { return 0; }
		}

		public int SpecificationMinorVersion
		{
			get { return 0; }
		}

		public string[] GetSupportedInstrumentModels()
		{
			foreach (AssemblyMetadataAttribute metadata in this.DriverAssembly.GetCustomAttributes<AssemblyMetadataAttribute>())
			{
				if (metadata.Key == "SupportedInstrumentModels")
				{
					return metadata.Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
				}
			}
			return new string[0];
		}

		public string[] GetGroupCapabilities()
		{
			return new string[0];
		}

		public void Close()
		{
			this.driver.CloseSession();
		}

		public void ResetInterchangeCheck()
		{
		}

		/// <summary>
		/// Does nothing in this stub, which keeps no attribute cache, whereas in IVI.NET this call
		/// invalidates every cached attribute value.
		/// </summary>
		public void InvalidateAllAttributes()
		{
		}

		public IIviDriverLock Lock()
		{
			return this.driver.TakeLock(Timeout.InfiniteTimeSpan);
		}

		public IIviDriverLock Lock(PrecisionTimeSpan maxTime)
		{
			return this.driver.TakeLock(maxTime.Value);
		}
	}
	#endregion

	#region Services and markers
	public static class ErrorService
	{
		public static NotSupportedException OperationNotSupported(string interfaceName, string memberName)
		{
			return new NotSupportedException(interfaceName + "." + memberName + " is not supported by this driver.");
		}
	}

	public static class NclResources
	{
		public const string ErrorQueryNoError = "No error.";

		public const string SelfTestPassed = "Self test passed.";
	}

	public abstract class DriverMemberAttribute : Attribute
	{
		public bool Lock { get; set; } = true;

		public bool SuppressPollInstrumentErrors { get; set; }
	}

	public sealed class DriverMethodAttribute : DriverMemberAttribute
	{
	}

	public sealed class DriverPropertyAttribute : DriverMemberAttribute
	{
	}

	public sealed class DriverEventAttribute : DriverMemberAttribute
	{
	}

	public sealed class NimbusCompilerModifiedAttribute : Attribute
	{
	}

	public enum SimulationMode
	{
		ConstantValue
	}

	public sealed class SimulationAttribute : Attribute
	{
		public SimulationAttribute(SimulationMode mode)
		{
			this.Mode = mode;
		}

		public SimulationMode Mode { get; }

		public string Default { get; set; }
	}
	#endregion
}
