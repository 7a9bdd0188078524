/*
 * Carries the outcome of a docket run to event handlers: the worst icon shown and whether the run
 * was cancelled.
 */
namespace Galvira.FinModel
{
using System;

/// <summary>
/// OnlineDocketFinishedEventArgs.
/// </summary>
public class OnlineDocketFinishedEventArgs : EventArgs
{
    private OnlineDocketIcon    m_nWorstIcon;
    private bool                m_fCancelled;

    public OnlineDocketFinishedEventArgs(OnlineDocketIcon nWorstIcon, bool fCancelled)
    {
        m_nWorstIcon = nWorstIcon;
        m_fCancelled = fCancelled;
    }

    public OnlineDocketIcon WorstIcon
    {
        get { return m_nWorstIcon; }
    }

    public bool Cancelled
    {
        get { return m_fCancelled; }
    }

    public bool Success
    {
        // Depends on the enum order: any icon at or below Info counts as success.
        get { return m_nWorstIcon <= OnlineDocketIcon.Info; }
    }
}
}
