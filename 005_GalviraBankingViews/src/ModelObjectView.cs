using System;
using System.Collections.Generic;
using Galvira.FinModel;
using Galvira.Printing;

namespace Galvira.BankingViews
{
    /// <summary>
    /// Model view for displaying a collection of ModelObjects in a table.
    /// </summary>
    public abstract class ModelObjectView<TModelObject>
        :
        IDisposable, IModelObjectView
        where TModelObject : ModelObject
    {
        // class ModelObjectView<TModelObject>

        // List of model objects to display. Access to the list is guarded by
        // locking the list itself.

        private List<TModelObject> m_vObjects;
        /// <summary>
        /// These status fields are written by Refresh under the list lock but read without it.
        /// </summary>
        private Model m_aModel;
        private ViewID m_nViewID;
        private string m_sStatusLabel;
        private decimal m_nStatusValue;
        private string m_sStatusCurrency;
        private TableLayout m_aTableLayout;
        private string m_sSortColumn;
        private TableSortOrder m_nSortOrder;
        private IComparer<TModelObject> m_aComparer;
        /// <summary>
        /// m_fChanged and m_fInChangedEvent let OnChanged merge nested Refresh calls into repeated
        /// broadcasts instead of recursive ones.
        /// </summary>
        private bool m_fChanged, m_fInChangedEvent;


        /// <summary>
        /// Construct a model view for displaying a collection of ModelObjects in a table.
        /// </summary>
        protected ModelObjectView(Model aModel, ViewID nViewID)
        {
            m_vObjects = new List<TModelObject>();

            m_aModel = aModel;
            m_nViewID = nViewID;

            m_sSortColumn = TableSettings.GetTableSortColumn(m_nViewID);
            m_nSortOrder = TableSettings.GetTableSortOrder(m_nViewID);

            // The saved sort column and order are restored per ViewID, so each view keeps its own
            // sort across sessions.
            m_aComparer = _CreateComparer(m_sSortColumn, m_nSortOrder);
        }


        /// <summary>
        /// Clean up.
        /// </summary>
        public virtual void Dispose()
        {
            if (m_vObjects != null)
            {
                // Objects are released under the lock so that no GetObjects or Refresh sees a
                // half-cleared list.
                lock (m_vObjects)
                {
                    OnReleaseObjects(m_vObjects);
                    m_vObjects.Clear();
                }

                // After Dispose, any member that locks m_vObjects throws, because the lock target
                // is null.
                m_vObjects = null;
            }

            m_aModel = null;
        }


        /// <summary>
        /// Snapshot array of the list of objects to be listed.
        /// </summary>
        /// <remarks>
        /// After calling this method, each object's RowNumber can be used as index in
        /// the returned array to obtain the returned object instance.
        /// </remarks>
        public TModelObject[] GetObjects()
        {
            TModelObject[] vObjects;

            lock (m_vObjects)
            {
                int nCount = m_vObjects.Count;
                vObjects = new TModelObject[nCount];

                for (int i = 0; i < nCount; i++)
                {
                    TModelObject aObject = m_vObjects[i];
                    // RowNumber is set as a side effect, so each object's RowNumber is its index
                    // in this snapshot until the next call.
                    aObject.RowNumber = i;

                    vObjects[i] = aObject;
                }
            }

            return vObjects;
        }


        /// <summary>
        /// Snapshot array of the listed objects at the given indices.
        /// </summary>
        /// <param name="vnObjectIndices">Selected object indices.</param>
        public TModelObject[] GetObjects(int[] vnObjectIndices)
        {
            List<int> vIndices = new List<int>(vnObjectIndices.Length);
            vIndices.AddRange(vnObjectIndices);
            // The indices are sorted and duplicates removed, so the result follows list order. For
            // example, {3, 1, 3} gives the objects at 1 and 3.
            vIndices.Sort();

            int nPrevIndex = -1;
            TModelObject[] vObjects;

            // remove any duplicates
            for (int i = 0; i < vIndices.Count; )
            {
                if (vIndices[i] == nPrevIndex)
                    vIndices.RemoveAt(i);
                else
                {
                    nPrevIndex = vIndices[i];
                    i++;
                }
            }

            vObjects = new TModelObject[vIndices.Count];

            lock (m_vObjects)
            {
                for (int i = 0; i < vIndices.Count; i++)
                {
                    // Indices are not range-checked; an index out of range after a refresh throws
                    // ArgumentOutOfRangeException.
                    vObjects[i] = m_vObjects[vIndices[i]];
                }
            }

            return vObjects;
        }


        /// <summary>
        /// Count objects listed in the view.
        /// </summary>
        public int Count
        {
            get
            {
                lock (m_vObjects)
                {
                    return m_vObjects.Count;
                }
            }
        }


        /// <summary>
        /// Text for the empty table display.
        /// </summary>
        public virtual string EmptyText
        {
            get
            {
                return ViewName.GetViewHelpText(m_nViewID); // default empty message
            }
        }


        /// <summary>
        /// Get the item status label displayed in the list footer row.
        /// </summary>
        public virtual string StatusLabel
        {
            get
            {
                return m_sStatusLabel;
            }
        }


        /// <summary>
        /// Get the item status amount displayed in the list footer row.
        /// </summary>
        public decimal StatusValue
        {
            get
            {
                return m_nStatusValue;
            }
        }


        /// <summary>
        /// Get the item status currency displayed in the list footer row.
        /// </summary>
        public string StatusCurrency
        {
            get
            {
                return m_sStatusCurrency;
            }
        }


        /// <summary>
        /// Get the item status amount displayed in the list footer row as display string.
        /// </summary>
        public virtual string StatusValueDisplayString
        {
            get
            {
                // An empty or null label also hides the value, so overrides of StatusLabel control
                // whether the footer amount appears.
                if (String.IsNullOrEmpty(StatusLabel))
                    return null;

                return ModelAmount.FormatCurrency(m_nStatusValue, m_sStatusCurrency);
            }
        }


        /// <summary>
        /// Get string displayed in a badge symbol indicating the number of items with
        /// unhandled state required. For example unread messages or open invoices.
        /// </summary>
        public virtual string BadgeText
        {
            get
            {
                int nCount = BadgeCount;

                return nCount != 0 ? nCount.ToString() : null;
            }
        }


        /// <summary>
        /// Number of items unhandled.
        /// Gets item count but zero if there are no items in the caption/badge.
        /// </summary>
        public virtual int BadgeCount
        {
            get
            {
                return 0;
            }
        }


        /// <summary>
        /// Gets the count of messages which are marked as unread.
        /// </summary>
        public virtual int UnreadCount
        {
            get
            {
                return 0;
            }
        }


        /// <summary>
        /// Perform the "Check all items" (or "required") command.
        /// </summary>
        public virtual void CheckAll()
        {
        }


        /// <summary>
        /// True if the model view has a button for checking all items in the view.
        /// </summary>
        public virtual bool EnableCheckAll
        {
            get
            {
                return false;
            }
        }


        /// <summary>
        /// True if the model view has a compose/new button in the toolbar.
        /// </summary>
        public virtual bool HasNewButton
        {
            get
            {
                return false;
            }
        }


        /// <summary>
        /// True if the NewButton is currently enabled.
        /// </summary>
        public virtual bool EnableNewButton
        {
            get
            {
                return false;
            }
        }


        /// <summary>
        /// Event broadcast when the view changes.
        /// </summary>
        public event EventHandler<EventArgs> Changed;


        /// <summary>
        /// The model instance to query data for the view from.
        /// </summary>
        public Model Model
        {
            get { return m_aModel; }
        }


        /// <summary>
        /// The ViewID identifying the model view.
        /// </summary>
        public ViewID ViewID
        {
            get { return m_nViewID; }
        }


        /// <summary>
        /// The layout of the table displaying the objects in the view.
        /// </summary>
        public TableLayout TableLayout
        {
            get
            {
                // The layout is loaded on first use and cached; RefreshTableLayout clears the
                // cache to force a reload.
                if (m_aTableLayout == null)
                    m_aTableLayout = OnLoadTableLayout(m_nViewID);

                return m_aTableLayout;
            }
        }


        /// <summary>
        /// The column the view is currently sorted by.
        /// </summary>
        public string SortColumn
        {
            get
            {
                return m_sSortColumn;
            }
        }


        /// <summary>
        /// The sort order the view is currently sorted in.
        /// </summary>
        public TableSortOrder SortOrder
        {
            get
            {
                return m_nSortOrder;
            }
        }


        /// <summary>
        /// The position the table initially scrolls to.
        /// </summary>
        public virtual TableScrollPosition DefaultScrollPosition
        {
            get
            {
                return TableScrollPosition.Newest;
            }
        }


        /// <summary>
        /// Set the column the table is sorted by and the sorting order upwards or downwards.
        /// </summary>
        public void SetSortOrder(string sSortColumn, TableSortOrder nSortOrder)
        {
            // Setting the same column and order is a no-op, so the settings write and Changed
            // broadcast happen only on a real change.
            if (sSortColumn != m_sSortColumn || nSortOrder != m_nSortOrder)
            {
                m_sSortColumn = sSortColumn;
                m_nSortOrder = nSortOrder;
                m_aComparer = _CreateComparer(sSortColumn, nSortOrder);

                TableSettings.SetTableSortColumn(m_nViewID, sSortColumn);
                TableSettings.SetTableSortOrder(m_nViewID, nSortOrder);

                lock (m_vObjects)
                {
                    // Only a re-sort is needed, not a full refresh; the event carries
                    // ModelCollectionChange.Sort so listeners can tell the two apart.
                    _SortObjects();
                }

                OnChanged(new ModelCollectionChangedEventArgs(ModelCollectionChange.Sort));
            }
        }


        /// <summary>
        /// Create a new document for reporting the entries in this view.
        /// </summary>
        /// <param name="vnObjectIndices">Optional indices of the objects to print.</param>
        /// <returns>Report document.</returns>
        public ReportDocument CreateReport(int[] vnObjectIndices)
        {
            bool fAllObjects = false;
            TModelObject[] vObjects;

            if (vnObjectIndices == null)
            {
                vObjects = GetObjects();
                // Only a full listing prints the footer totals, since status values cover the
                // whole view rather than a selection.
                fAllObjects = true;
            }
            else
            {
                vObjects = GetObjects(vnObjectIndices);
            }

            // The report contents come from the snapshot, so later refreshes do not change a
            // report already created.
            ModelDocument aReport = OnCreateReportDocument();

            OnFillReport(aReport, vObjects, fAllObjects);

            return aReport;
        }


        /// <summary>
        /// Create a new document for reporting the entries in an object list.
        /// </summary>
        /// <param name="aObjectList">List of objects to print, or null.</param>
        /// <returns>Report document.</returns>
        public ReportDocument CreateReportForObjectList(ModelObjectList aObjectList)
        {
            // A null list prints the whole view with totals; a given list prints only its objects,
            // without totals.
            if (aObjectList == null)
                return CreateReport(null);

            TModelObject[] vObjects = new TModelObject[aObjectList.Count];
            aObjectList.CopyTo(vObjects, 0);

            ModelDocument aReport = OnCreateReportDocument();

            OnFillReport(aReport, vObjects, false);

            return aReport;
        }


        // Members

        /// <summary>
        /// The application settings store.
        /// </summary>
        protected AppBase.IAppSettings Settings
        {
            get { return AppBase.App.Singleton.Settings; }
        }


        // Operations

        /// <summary>
        /// Clear the cached table layout to regenerated it if needed.
        /// </summary>
        protected void RefreshTableLayout()
        {
            m_aTableLayout = null;
        }


        /// <summary>
        /// Refresh the model view, usually as the result of model events.
        /// </summary>
        protected void Refresh(EventArgs e = null)
        {
            // Release, clear, provide, sort and status run in this order under one lock, so
            // readers never see an unsorted or partial list and the status always matches the
            // sorted objects.
            lock (m_vObjects)
            {
                OnReleaseObjects(m_vObjects);
                m_vObjects.Clear();
                OnProvideObjects(m_vObjects);
                _SortObjects();
                OnProvideStatus(m_vObjects, out m_sStatusLabel, out m_nStatusValue, out m_sStatusCurrency);
            }

            // Changed is raised outside the lock, so handlers can call GetObjects or Count without
            // blocking other threads while they run.
            OnChanged(e != null ? e : EventArgs.Empty);
        }


        // Virtuals

        /// <summary>
        /// Release objects when the view is refreshed (default: do nothing).
        /// </summary>
        /// <param name="vObjects">Objects displayed in this view, being cleared.</param>
        protected virtual void OnReleaseObjects(List<TModelObject> vObjects)
        {
        }


        /// <summary>
        /// Fill a collection of model objects to be displayed.
        /// </summary>
        /// <param name="vObjects">Cleared collection to add objects to.</param>
        protected abstract void OnProvideObjects(List<TModelObject> vObjects);


        /// <summary>
        /// Fill the items view status (label, amount, currency).
        /// </summary>
        /// <param name="vObjects">Collection of items displayed in the view.</param>
        /// <param name="sStatusLabel">Label for the items view status.</param>
        /// <param name="nStatusValue">Value for the items view status.</param>
        /// <param name="sStatusCurrency">Currency Code for the items view status.</param>
        protected virtual void OnProvideStatus(ICollection<TModelObject> vObjects,
                                               out string sStatusLabel, out decimal nStatusValue, out string sStatusCurrency)
        {
            sStatusLabel = null;
            nStatusValue = 0.0m;
            sStatusCurrency = null;
        }


        /// <summary>
        /// Sort a collection of model objects to be displayed (default: natural order).
        /// </summary>
        /// <param name="vObjects">Collection of objects to sort.</param>
        /// <remarks>
        /// Used only if no sort column comparer is active.
        /// </remarks>
        protected virtual void OnSortObjects(List<TModelObject> vObjects)
        {
            // The default uses the objects' own comparison; an element type that does not
            // implement IComparable throws InvalidOperationException when there are at least two
            // elements.
            vObjects.Sort();
        }


        /// <summary>
        /// Query the table layout to display model objects in this view with.
        /// </summary>
        /// <param name="nViewID">The ID of the view to display.</param>
        protected virtual TableLayout OnLoadTableLayout(ViewID nViewID)
        {
            return TableLayout.Load(nViewID, AcctTypes.All);
        }


        /// <summary>
        /// Create a report document for printing objects in this model view.
        /// </summary>
        protected virtual ModelDocument OnCreateReportDocument()
        {
            return m_aModel.CreateReportDocument(m_nViewID, null);
        }


        /// <summary>
        /// Generate a model document containing a report from a snapshot list of objects.
        /// </summary>
        /// <param name="aReport">Report to fill with objects.</param>
        /// <param name="vObjects">Objects to print.</param>
        /// <param name="fAllObjects">True to print all footer rows (such as totals),
        /// false to print filter items subset.</param>
        protected virtual void OnFillReport(ModelDocument aReport, TModelObject[] vObjects, bool fAllObjects)
        {
            // add table containing model objects
            ReportSnippet aTable = TableLayout.CreateReportSnippet(m_aModel.Settings, vObjects);
            aReport.AddSnippet(aTable);

            if (fAllObjects)
            {
                // add dictionary items
                ReportDictionary aSummary = new ReportDictionary();

                aSummary.TopMargin = 40.0f;
                aSummary.AddItem(StatusLabel, StatusValueDisplayString);
                aReport.AddSnippet(aSummary);
            }
        }


        /// <summary>
        /// Called when the view changes through OnChanged() call by a derived class,
        /// or if the Refresh method is called.
        /// </summary>
        /// <param name="aArgs">Event argument.</param>
        protected virtual void OnChanged(EventArgs aArgs)
        {
            // broadcast Changed event once recipients return
            if (Changed != null)
            {
                // This flag is set even during a broadcast, so a nested change makes the outer
                // loop broadcast once more instead of recursing.
                m_fChanged = true;

                // return immediately if Changed is already broadcasting to recipients
                if (m_fInChangedEvent)
                    return;

                // broadcast Changed until recipients have no more Refresh requests
                m_fInChangedEvent = true;

                while (m_fChanged)
                {
                    m_fChanged = false;

                    // A later pass reuses the first call's arguments, so any arguments from a
                    // nested change are lost.
                    Changed(this, aArgs);
                }

                // If a handler throws, this flag stays set and later changes are only flagged,
                // never broadcast.
                m_fInChangedEvent = false;
            }
        }

        /// <summary>
        /// The event broadcast whenever the view should be scrolled to the newest entries.
        /// </summary>
        public event EventHandler<EventArgs> ScrollToNewest;


        /// <summary>
        /// Called when the view should scroll to show to the latest entries.
        /// </summary>
        /// <param name="aArgs">Event argument.</param>
        protected virtual void OnScrollToNewest(EventArgs aArgs)
        {
            if (ScrollToNewest != null)
                ScrollToNewest(this, aArgs);
        }


        // ---- Private Methods ----

        void _SortObjects()
        {
            // A column comparer takes precedence; OnSortObjects runs only when no column sort is
            // set.
            if (m_aComparer != null)
                m_vObjects.Sort(m_aComparer);
            else
                OnSortObjects(m_vObjects);
        }


        static IComparer<TModelObject> _CreateComparer(string sSortColumn, TableSortOrder nSortOrder)
        {
            // A null column or an order of None means no comparer, so OnSortObjects sorts instead.
            if (sSortColumn != null && nSortOrder != TableSortOrder.None)
            {
                bool fReversed = nSortOrder == TableSortOrder.Descending;

                // Statement entries sorted by date use dedicated comparers; the double cast is
                // needed because the generic type cannot be converted directly.
                if (typeof(TModelObject) == typeof(AcctStmtEntry))
                {
                    if (sSortColumn == "EntryDate")
                        return (IComparer<TModelObject>)(object)(new PaymtDateComparer<AcctStmtEntry>(fReversed));

                    if (sSortColumn == "ValueDate")
                        return (IComparer<TModelObject>)(object)(new AcctStmtValueDateComparer(fReversed));
                }

                return new ModelObjectComparer<TModelObject>(sSortColumn, fReversed);
            }

            return null;
        }
    }
}
