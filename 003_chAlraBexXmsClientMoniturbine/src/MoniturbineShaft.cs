namespace ch.AlraBex.Xms.Client.Moniturbine
{
	using System;

	public class MoniturbineShaft : MoniturbineItem, IDisposable
	{
		public unsafe EngineModelManager* m_engineModelManager;

		public MoniturbineStageCollection m_stages;

		public MoniturbineBearingCollection m_bearings;

		public object m_tag;

		public virtual unsafe Int64 Id
		{
			get
			{
				// The identifier is held as a 32-bit integer at byte offset 260 of the manager, so
				// the getter widens it to Int64.
				Int64 num = *((Int32*)checked((IntPtr)this.m_engineModelManager + 260));
				Int64 result = num;
				return result;
			}
			// The cast to Int32 is unchecked, so values outside the Int32 range are stored
			// wrapped; for example, 4294967297 reads back as 1.
			set
			{
				*((Int32*)checked((IntPtr)this.m_engineModelManager + 260)) = (Int32)value;
			}
		}

		public virtual MoniturbineItemType ItemType
		{
			get
			{
				MoniturbineItemType result = MoniturbineItemType.Shaft;
				return result;
			}
		}

		public virtual object Tag
		{
			get
			{
				object result = this.m_tag;
				return result;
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
				bool result = false;
				return result;
			}
			set
			{
			}
		}

		public virtual unsafe Single Diameter
		{
			get
			{
				// Diameter and length are adjacent floats at byte offsets 664 and 668. Each
				// accessor reads and writes the native store directly.
				float num = *((float*)checked((IntPtr)this.m_engineModelManager + 664));
				float result = num;
				return result;
			}
			set
			{
				*((float*)checked((IntPtr)this.m_engineModelManager + 664)) = value;
			}
		}

		public virtual unsafe Single Length
		{
			get
			{
				float num = *((float*)checked((IntPtr)this.m_engineModelManager + 668));
				float result = num;
				return result;
			}
			set
			{
				*((float*)checked((IntPtr)this.m_engineModelManager + 668)) = value;
			}
		}

		public virtual unsafe Single XOffset
		{
			get
			{
				// X and Y offsets share the block at byte offset 672. Index 0 selects X and index
				// 1 selects Y, so swapping them exchanges the axes.
				float num = *Module1.OffsetAt((NativeOffsetPair*)checked((IntPtr)this.m_engineModelManager + 672), 0);
				float result = num;
				return result;
			}
			set
			{
				*Module1.OffsetAt((NativeOffsetPair*)checked((IntPtr)this.m_engineModelManager + 672), 0) = value;
			}
		}

		public virtual unsafe Single YOffset
		{
			get
			{
				float num = *Module1.OffsetAt((NativeOffsetPair*)checked((IntPtr)this.m_engineModelManager + 672), 1);
				float result = num;
				return result;
			}
			set
			{
				*Module1.OffsetAt((NativeOffsetPair*)checked((IntPtr)this.m_engineModelManager + 672), 1) = value;
			}
		}

		public virtual MoniturbineStageCollection Stages
		{
			get
			{
				MoniturbineStageCollection result = this.m_stages;
				return result;
			}
		}

		public virtual MoniturbineBearingCollection Bearings
		{
			get
			{
				MoniturbineBearingCollection result = this.m_bearings;
				return result;
			}
		}

		public unsafe MoniturbineShaft(EngineModelManager* engineModelManager)
		{
			this.m_engineModelManager = engineModelManager;
			// Stages and bearings are built over the same manager pointer as the shaft, so all
			// three read one native store.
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
			GC.SuppressFinalize(this);
		}
	}
}
