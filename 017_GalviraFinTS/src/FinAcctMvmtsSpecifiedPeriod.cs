using System;
using System.IO;

using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// Represents a business transaction Request Bank Statement Entries for Specified Period (FinAcctMvmtsSpecifiedPeriod) FinTS order.
	/// </summary>
	public class FinAcctMvmtsSpecifiedPeriod : FinOrder
	{
		/// <summary>
		/// Initializes a new <see cref="FinAcctMvmtsSpecifiedPeriod"/> order with the specified order segment.
		/// </summary>
		/// <param name="aOrderSegment">Payload segment the order takes for creating a FinTS message.</param>
		public FinAcctMvmtsSpecifiedPeriod(FinSegment aOrderSegment)
			: base(aOrderSegment, "FinAcctMvmtsSpecifiedPeriod")
		{
		}


		/// <summary>
		/// Returns SWIFT MT940 message with booked transactions for the order's <see cref="FinAcct"/> and period, or <c>null</c> if none were received.
		/// </summary>
		/// <remarks>
		/// <para>Create an instance of <see cref="FinAcctMvmtsSpecifiedPeriodBuilder"/> if you haven't already and use <see cref="FinAcctMvmtsSpecifiedPeriodBuilder.Build"/> to build an order.</para>
		/// <para>Begin an inbox processing cycle by executing the order using <see cref="FinSession.Execute"/>/<see cref="FinSession.ExecuteBegin"/>.</para>
		/// </remarks>
		public SwiftStatementReader BookedTrans
		{
			get
			{
				if (m_aBookedTransBuffer == null)
				{
					return null;
				}

				// A new reader over the same bytes is built on each access, so every call starts
				// reading from the beginning.
				MemoryStream aMemoryStream = new MemoryStream(m_aBookedTransBuffer.Bytes, m_aBookedTransBuffer.Offset, m_aBookedTransBuffer.Length, false);
				SwiftReader aSwiftReader = new SwiftReader(aMemoryStream, SwiftOptions.ISSBackwardsCompatible);

				// Booked transactions are read with statement type 0, and non-booked transactions
				// with 942.
				return new SwiftStatementReader(aSwiftReader, 0);
			}
		}


		/// <summary>
		/// Gets the SWIFT MT940 buffer containing booked transactions for the order's <see cref="FinAcct"/> and period.
		/// </summary>
		/// <remarks>
		/// <para>Create an instance of <see cref="FinAcctMvmtsSpecifiedPeriodBuilder"/> if you haven't already and use <see cref="FinAcctMvmtsSpecifiedPeriodBuilder.Build"/> to build an order.</para>
		/// <para>Begin an inbox processing cycle by executing the order using <see cref="FinSession.Execute"/>/<see cref="FinSession.ExecuteBegin"/>.</para>
		/// </remarks>
		public FinByteBuffer BookedTransBuffer
		{
			get { return m_aBookedTransBuffer; }
		}


		/// <summary>
		/// Returns SWIFT MT942 message with non-booked transactions for the order's <see cref="FinAcct"/> and period, or <c>null</c> if none were received.
		/// </summary>
		/// <remarks>
		/// <para>Create an instance of <see cref="FinAcctMvmtsSpecifiedPeriodBuilder"/> if you haven't already and use <see cref="FinAcctMvmtsSpecifiedPeriodBuilder.Build"/> to build an order.</para>
		/// <para>Begin an inbox processing cycle by executing the order using <see cref="FinSession.Execute"/>/<see cref="FinSession.ExecuteBegin"/>.</para>
		/// </remarks>
		public SwiftStatementReader NonbookedTrans
		{
			get
			{
				if (m_aNonbookedTransBuffer == null)
				{
					return null;
				}

				MemoryStream aMemoryStream = new MemoryStream(m_aNonbookedTransBuffer.Bytes, m_aNonbookedTransBuffer.Offset, m_aNonbookedTransBuffer.Length, false);
				SwiftReader aSwiftReader = new SwiftReader(aMemoryStream, SwiftOptions.ISSBackwardsCompatible);

				return new SwiftStatementReader(aSwiftReader, 942);
			}
		}


		/// <summary>
		/// Gets the SWIFT MT942 buffer containing non-booked transactions for the order's <see cref="FinAcct"/> and period.
		/// </summary>
		/// <remarks>
		/// <para>Create an instance of <see cref="FinAcctMvmtsSpecifiedPeriodBuilder"/> if you haven't already and use <see cref="FinAcctMvmtsSpecifiedPeriodBuilder.Build"/> to build an order.</para>
		/// <para>Begin an inbox processing cycle by executing the order using <see cref="FinSession.Execute"/>/<see cref="FinSession.ExecuteBegin"/>.</para>
		/// </remarks>
		public FinByteBuffer NonbookedTransBuffer
		{
			get { return m_aNonbookedTransBuffer; }
		}

		//----------+----------+----------+----------+----------+----------+----------+----------+----------+----------+

		#region Implementation (Common)


		protected override void OnExecuteComplete()
		{
			// Responses split across several segments are joined into one buffer. The first buffer
			// received becomes the accumulator and is appended to in place.
			foreach (FinSegment aSegment in this.ResponseSegments)
			{
				FinByteBuffer aBookedTransBuffer = aSegment.GetBinaryElement(2, 1);

				if (aBookedTransBuffer != null)
				{
					if (m_aBookedTransBuffer == null)
					{
						m_aBookedTransBuffer = aBookedTransBuffer;
					}
					else
					{
						m_aBookedTransBuffer.AppendByteBuffer(aBookedTransBuffer);
					}
				}

				FinByteBuffer aNonbookedTransBuffer = aSegment.GetBinaryElement(3, 1);

				if (aNonbookedTransBuffer != null)
				{
					if (m_aNonbookedTransBuffer == null)
					{
						m_aNonbookedTransBuffer = aNonbookedTransBuffer;
					}
					else
					{
						m_aNonbookedTransBuffer.AppendByteBuffer(aNonbookedTransBuffer);
					}
				}
			}
		}


		protected override bool InsertScrollRef(string sScrollRef)
		{
			if (sScrollRef == null)
			{
				throw new ArgumentNullException();
			}

			// A scroll reference must be 1 to 35 characters. Build skips this check when it writes
			// the same element.
			if (sScrollRef.Length == 0 || sScrollRef.Length > 35)
			{
				throw new ArgumentOutOfRangeException();
			}

			this.OrderSegment.SetStringElement(7, 1, sScrollRef);
			return true;
		}


		#endregion  // Implementation (Common)

		//----------+----------+----------+----------+----------+----------+----------+----------+----------+----------+

		#region Instance Data (Private)

		private FinByteBuffer m_aBookedTransBuffer;
		private FinByteBuffer m_aNonbookedTransBuffer;

		#endregion  // Instance Data (Private)
	}
}
