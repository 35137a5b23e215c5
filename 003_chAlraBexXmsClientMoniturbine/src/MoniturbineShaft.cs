/*
 * Wraps a native EngineModelManager pointer as a shaft item. Id, Diameter, Length and the X/Y
 * offsets are read and written directly in that native memory at fixed byte offsets, so each
 * access sees the current native state with no cached copy. The constructor passes the same
 * pointer to new stage and bearing collections, so all three share one native object.
 */
namespace ch.AlraBex.Xms.Client.Moniturbine
{
	using System;

	public class MoniturbineShaft : MoniturbineItem, IDisposable
	{
		/// <summary>
		/// Must point to a live native object while any property is used; nothing in this class
		/// frees it.
		/// </summary>
		public unsafe EngineModelManager* m_engineModelManager;

		public MoniturbineStageCollection m_stages;

		public MoniturbineBearingCollection m_bearings;

		public object m_tag;

		public virtual unsafe Int64 Id
		{
			get
			{
				return *((Int32*)((byte*)this.m_engineModelManager + 260));
			}
			// The Int64 value is cast to Int32 unchecked, so high bits are dropped: storing
			// 4294967297 reads back as 1.
			set
			{
				*((Int32*)((byte*)this.m_engineModelManager + 260)) = (Int32)value;
			}
		}

		public virtual MoniturbineItemType ItemType
		{
			get
			{
				return MoniturbineItemType.Shaft;
			}
		}

		public virtual object Tag
		{
			get
			{
				return this.m_tag;
			}
			set
			{
				this.m_tag = value;
			}
		}

		public virtual bool Selected
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		public virtual unsafe Single Diameter
		{
			get
			{
				return *((float*)((byte*)this.m_engineModelManager + 664));
			}
			set
			{
				*((float*)((byte*)this.m_engineModelManager + 664)) = value;
			}
		}

		public virtual unsafe Single Length
		{
			get
			{
				return *((float*)((byte*)this.m_engineModelManager + 668));
			}
			set
			{
				*((float*)((byte*)this.m_engineModelManager + 668)) = value;
			}
		}

		public virtual unsafe Single XOffset
		{
			// Element 0 of the pair at byte 672; YOffset uses element 1 of the same pair.
			get
			{
				return *Module1.OffsetAt((NativeOffsetPair*)((byte*)this.m_engineModelManager + 672), 0);
			}
			set
			{
				*Module1.OffsetAt((NativeOffsetPair*)((byte*)this.m_engineModelManager + 672), 0) = value;
			}
		}

		public virtual unsafe Single YOffset
		{
			get
			{
				return *Module1.OffsetAt((NativeOffsetPair*)((byte*)this.m_engineModelManager + 672), 1);
			}
			set
			{
				*Module1.OffsetAt((NativeOffsetPair*)((byte*)this.m_engineModelManager + 672), 1) = value;
			}
		}

		public virtual MoniturbineStageCollection Stages
		{
			get
			{
				return this.m_stages;
			}
		}

		public virtual MoniturbineBearingCollection Bearings
		{
			get
			{
				return this.m_bearings;
			}
		}

		public unsafe MoniturbineShaft(EngineModelManager* engineModelManager)
		{
			this.m_engineModelManager = engineModelManager;
			this.m_stages = new MoniturbineStageCollection(engineModelManager);
			this.m_bearings = new MoniturbineBearingCollection(engineModelManager);
		}

		private void ReleaseResources()
		{
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.ReleaseResources();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			// Keeps a finalizer from running for an object already disposed.
			GC.SuppressFinalize(this);
		}
	}
}
