/*
 * Holds the header texts for one portfolio item (name, quantity, performance and value) plus a
 * loss flag, and raises a change event only when a setter receives a value different from the
 * stored one. The class is abstract, so a derived type reacts either by overriding the protected
 * On… methods or by subscribing to the public events. Text mirrors StockValue. StockValueLoss has
 * no event of its own and shares StockValueChanged with StockValue.
 */
using System;

using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
    public abstract class PortfItemHeaderComponent : FormComponentImpl
    {
        string m_sStockName;
        string m_sStockQuantity;
        string m_sStockPerformance;
        string m_sStockValue;
        bool   m_fStockValueLoss;

        protected PortfItemHeaderComponent(FormPanelImpl aPanel)
									: base(aPanel)
        {
        }

        /// <summary>
        /// Reading returns the same string as StockValue; assigning does nothing, so the header's
        /// text can only be changed through StockValue.
        /// </summary>
        public sealed override string Text
        {
            get { return m_sStockValue; }
            set { }
        }

        public string StockName
        {
            get { return m_sStockName; }
            set
            {
                // Comparison is by string value, so setting the same text twice raises the event
                // once; null is a valid value and differs from any string.
                if(value != m_sStockName)
                {
                    m_sStockName = value;
                    OnStockNameChanged(EventArgs.Empty);
                }
            }
        }

        public string StockQuantity
        {
            get { return m_sStockQuantity; }
            set
            {
                if(value != m_sStockQuantity)
                {
                    m_sStockQuantity = value;
                    OnStockQuantityChanged(EventArgs.Empty);
                }
            }
        }

        public string StockPerformance
        {
            get { return m_sStockPerformance; }
            set
            {
                if(value != m_sStockPerformance)
                {
                    m_sStockPerformance = value;
                    OnStockPerformanceChanged(EventArgs.Empty);
                }
            }
        }

        public string StockValue
        {
            get { return m_sStockValue; }
            set
            {
                if(value != m_sStockValue)
                {
                    m_sStockValue = value;
                    OnStockValueChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// A flip of the loss flag raises StockValueChanged, so one handler on that event covers
        /// both the amount and how it is marked.
        /// </summary>
        public bool StockValueLoss
        {
            get { return m_fStockValueLoss; }
            set
            {
                if(value != m_fStockValueLoss)
                {
                    m_fStockValueLoss = value;
                    OnStockValueChanged(EventArgs.Empty);
                }
            }
        }

        public event EventHandler StockNameChanged;
        public event EventHandler StockQuantityChanged;
        public event EventHandler StockPerformanceChanged;
        public event EventHandler StockValueChanged;

        /// <summary>
        /// Each On… method raises its event with this component as sender and does nothing when no
        /// handler is attached.
        /// </summary>
        protected virtual void OnStockNameChanged(EventArgs e)
        {
            if(StockNameChanged != null)
                StockNameChanged(this, e);
        }

        protected virtual void OnStockQuantityChanged(EventArgs e)
        {
            if(StockQuantityChanged != null)
                StockQuantityChanged(this, e);
        }

        protected virtual void OnStockPerformanceChanged(EventArgs e)
        {
            if(StockPerformanceChanged != null)
                StockPerformanceChanged(this, e);
        }

        protected virtual void OnStockValueChanged(EventArgs e)
        {
            if(StockValueChanged != null)
                StockValueChanged(this, e);
        }
    }
}
