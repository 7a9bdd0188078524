/*
 * Carries the outbox order that an Outbox event such as OrderPosted concerns.
 */
using System;

namespace Galvira.FinModel
{
	public class OutboxOrderEventArgs : EventArgs
	{
		internal OutboxOrderEventArgs(OutboxOrder aOrder)
		{
			m_aOrder = aOrder;
		}

		public OutboxOrder Order
		{
			get { return m_aOrder; }
		}

		OutboxOrder m_aOrder;
	}
}
