/*
 * Maps an Android SeekBar, whose progress runs from 0 to Max, onto the range MinValue to MaxValue
 * by adding MinValue as an offset. Every progress change is reported through OnValueChanged.
 */
using System;
using System.Linq;
using Android.Widget;
using Android.Views;

namespace Galvira.Forms
{
    public class FormSeekBarComponentImpl: FormSeekBarComponent
    {
        SeekBar m_aSeekBar;
        int m_nMinValue;
        int m_nMaxValue;

        public FormSeekBarComponentImpl
        (
            FormPanelImpl aForm,
            SeekBar aSeekBar
        )
            : base (aForm)
        {
            m_aSeekBar = aSeekBar;
            // Until SetRange is called, the range runs from 0 to the bar's own Max.
            m_nMaxValue = aSeekBar.Max;
            m_aSeekBar.ProgressChanged += SeekBar_ProgressChanged;
        }

        private void SeekBar_ProgressChanged
        (
            object sender,
            SeekBar.ProgressChangedEventArgs e
        )
        {
            OnValueChanged (EventArgs.Empty);
        }

        public override int Value
        {
            set
            {
                // For example, the range 10..50 gives a Max of 40. Value = 5 clamps to progress 0,
                // which reads back as 10, and Value = 60 clamps to progress 40, which reads back
                // as 50.
                int nValue = value - m_nMinValue;
                if (nValue < 0) {
                    nValue = 0;
                }
                else if (nValue > m_aSeekBar.Max) {
                    nValue = m_aSeekBar.Max;
                }

                m_aSeekBar.Progress = nValue;
                OnValueChanged (EventArgs.Empty);
            }

            get
            {
                // The user's pick is rounded to a step of Increment.
                int nIncrement = Math.Max(Increment, 1);
                // With Increment 5 and MinValue 0, progress 7 gives (7+2)/5*5 = 5, and progress 8
                // gives (8+2)/5*5 = 10.
                return (m_aSeekBar.Progress + nIncrement / 2) / nIncrement * nIncrement + m_nMinValue;
            }
        }

        public override int MinValue
        {
            get { return m_nMinValue; }
        }

        public override int MaxValue
        {
            get { return m_nMaxValue; }
        }

        public override void SetRange (int nMinValue, int nMaxValue)
        {
            m_nMinValue = nMinValue;
            m_nMaxValue = nMaxValue;
            // The bar's Max is the span of the range.
            m_aSeekBar.Max = nMaxValue - nMinValue;
        }

        protected override void OnEnabledChanged (EventArgs e)
        {
            m_aSeekBar.Enabled = EffectiveEnabled;
            base.OnEnabledChanged (e);
        }
    }
}
