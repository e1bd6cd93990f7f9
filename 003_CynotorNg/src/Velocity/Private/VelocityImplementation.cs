/*
 * Acts as the single entry point for velocity requests. Start opens a portalV2 connection named
 * "VelocityServerNg" and keeps its reference. Until that reference is set, every request method
 * throws. After that, each method builds the matching session object, hands it back as the
 * caller's handle and calls the session's Start. Results reach the caller through the interface
 * passed in, with that same session object as the first argument. Cancel takes the handle back to
 * stop a pending request. Distribution up and down events are only logged.
 */
using System;
using System.Collections.Generic;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.PortalV2;
using Cynotor.Ng.PortalV2.Signaling;

namespace Cynotor.Ng.Velocity.Private
{
	internal class VelocityImplementation : Velocity, IDistribution
	{
		/// <summary>
		/// The single shared instance; the constructor is private.
		/// </summary>
		internal static readonly VelocityImplementation		Instance = new VelocityImplementation();

		private object _SystemReferenceVelocityPortal;
		public object SystemReferenceVelocityPortal
		{
			get { return _SystemReferenceVelocityPortal; }
		}

		private VelocityImplementation()
		{
		}

		public void Start()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, null))
			{
				// The request methods test this reference for null to decide whether Start has
				// run, and sessions pass it to StartSession.
				cynotor.ng.portalV2.Start("VelocityServerNg", null, out _SystemReferenceVelocityPortal);
			}
		}

		public void GetVelocity(IGetVelocity interfaceGetVelocity, object clientReferenceVelocity, out object systemReferenceVelocity, uint itemType, string itemInfo, uint? eventType = null, string searchReference = null)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, null))
			{
				if (_SystemReferenceVelocityPortal == null)
					throw new Exception("You must call cynotor.ng.velocity.Start() before using velocity functions");

				GetVelocity velo = new GetVelocity(clientReferenceVelocity, interfaceGetVelocity, itemType, itemInfo, eventType);
				// The handle is the session object itself, which every callback passes back as its
				// first argument, so the caller can match each result to its request.
				systemReferenceVelocity = velo;
				velo.Start();
			}
		}

		/// <summary>
		/// value is a uint here and widens to the ulong the session sends. count defaults to 1, and
		/// time and both condition lists are optional.
		/// </summary>
		public void SetVelocity(ISetVelocity interfaceSetVelocity, object clientReferenceVelocity, out object systemReferenceVelocity, uint itemType, string itemInfo, uint eventType, uint value, uint count = 1, DateTime? time = null, IEnumerable<Condition> countConditions = null, IEnumerable<Condition> valueConditions = null, string searchReference = null)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, null))
			{
				if (_SystemReferenceVelocityPortal == null)
					throw new Exception("You must call cynotor.ng.velocity.Start() before using velocity functions");

				SetVelocity velo = new SetVelocity(clientReferenceVelocity, interfaceSetVelocity, itemType, itemInfo, eventType, value, count, time, countConditions, valueConditions, searchReference);
				systemReferenceVelocity = velo;
				velo.Start();
			}
		}

		public void ResetVelocity(IResetVelocity interfaceResetVelocity, object clientReferenceVelocity, out object systemReferenceVelocity, uint itemType, string itemInfo, uint eventType)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, null))
			{
				if (_SystemReferenceVelocityPortal == null)
					throw new Exception("You must call cynotor.ng.velocity.Start() before using velocity functions");

				ResetVelocity velo = new ResetVelocity(clientReferenceVelocity, interfaceResetVelocity, itemType, itemInfo, eventType);
				systemReferenceVelocity = velo;
				velo.Start();
			}
		}

		public void Lock(ILock interfaceLock, object clientReferenceVelocity, out object systemReferenceVelocity, uint itemType, string itemInfo, uint duration, bool block)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, null))
			{
				if (_SystemReferenceVelocityPortal == null)
					throw new Exception("You must call cynotor.ng.velocity.Start() before using velocity functions");

				SetLock velo = new SetLock(clientReferenceVelocity, interfaceLock, itemType, itemInfo, duration, block);
				systemReferenceVelocity = velo;
				velo.Start();
			}
		}

		public void Unlock(IUnlock interfaceUnlock, object clientReferenceVelocity, out object systemReferenceVelocity, uint itemType, string itemInfo)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, null))
			{
				if (_SystemReferenceVelocityPortal == null)
					throw new Exception("You must call cynotor.ng.velocity.Start() before using velocity functions");

				Unlock velo = new Unlock(clientReferenceVelocity, interfaceUnlock, itemType, itemInfo);
				systemReferenceVelocity = velo;
				velo.Start();
			}
		}

		public void CheckLock(ICheckLock interfaceCheckLock, object clientReferenceVelocity, out object systemReferenceVelocity, uint itemType, string itemInfo)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, null))
			{
				if (_SystemReferenceVelocityPortal == null)
					throw new Exception("You must call cynotor.ng.velocity.Start() before using velocity functions");

				CheckLock velo = new CheckLock(clientReferenceVelocity, interfaceCheckLock, itemType, itemInfo);
				systemReferenceVelocity = velo;
				velo.Start();
			}
		}

		public void Cancel(object systemReferenceVelocity)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, null))
			{
				if (_SystemReferenceVelocityPortal == null)
					throw new Exception("You must call cynotor.ng.velocity.Start() before using velocity functions");

				// Anything that is not a VelocitySession, including null, is ignored, so
				// cancelling an unknown or already cleared handle does nothing.
				if (systemReferenceVelocity is VelocitySession)
					(systemReferenceVelocity as VelocitySession).Cancel();
			}
		}

		public void Cancel(ref object systemReferenceVelocity)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, null))
			{
				if (_SystemReferenceVelocityPortal == null)
					throw new Exception("You must call cynotor.ng.velocity.Start() before using velocity functions");

				Cancel(systemReferenceVelocity);
				// The caller's variable is nulled, so a repeated Cancel through it falls into the
				// null case above and does nothing.
				systemReferenceVelocity = null;
			}
		}

		/// <summary>
		/// Up and down events are only logged; pending sessions are not touched.
		/// </summary>
		void IDistribution.IDistributionUp(object SystemReference, object ClientReference, int iDistribution)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, null))
			{
				cynotor.ng.logtrace.Log("Velocity distribution {0} is up", iDistribution);
			}
		}

		void IDistribution.IDistributionDown(object SystemReference, object ClientReference, int iDistribution)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, null))
			{
				cynotor.ng.logtrace.Log("Velocity distribution {0} is down", iDistribution);
			}
		}

		public Awaitable awaitable
		{
			get { return AwaitableImplementation.Instance;  }
		}
	}
}
