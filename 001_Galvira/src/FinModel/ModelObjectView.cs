/*
 * Keeps a locked, sorted list of model objects for one UI table view and turns it into report
 * documents. Derived classes supply the objects through OnProvideObjects. Refresh then releases
 * the old list, refills it, sorts it with the column comparer or OnSortObjects, computes the
 * status line and raises Changed through the InvokeUI delegate. The sort column and order are
 * restored from TableSettings for the ViewID and saved back when changed, and every change
 * triggers Refresh. Index-based callers of GetObjects and CreateReport refer to the order produced
 * by the last Refresh.
 */
using System;
using System.Collections.Generic;
using Galvira.Printing;

namespace Galvira.FinModel
{
	/// <summary>
	/// Implements a particular view of model objects for the UI.
	/// </summary>
	/// <remarks>
	/// This class is intended to serve as a base class for all classes that provide
	/// UI view data. Because of the close interaction between the view and the UI,
	/// the base class provides the functionality to sort objects and create report data.
	/// Deriving from this class allows for extending to new object types, such as 
	/// accounts or domain objects. 
	/// Object instances are returned as object arrays, so the UI does not have to 
	/// know the real underlying type.
	/// </remarks>
	public abstract class ModelObjectView<TModelObject> : IDisposable, IModelObjectView where TModelObject : ModelObject
	{
		//--- Base Class Methods -------------

		protected abstract void OnProvideObjects(List<TModelObject> vObjects);


		//--- Lifecycle ------

		protected ModelObjectView(Model aModel, InvokeUI fnInvokeUI, ViewID nViewID)
		{
			m_aModel = aModel;
			m_fnInvokeUI = fnInvokeUI;

			m_nViewID = nViewID;
			m_sSortColumn = TableSettings.GetTableSortColumn(m_nViewID);
			m_nSortOrder = TableSettings.GetTableSortOrder(m_nViewID);

			// The constructor only restores the saved sort, so the list stays empty until a
			// derived class calls Refresh.
			m_aComparer = _CreateComparer(m_sSortColumn, m_nSortOrder);
		}


		~ModelObjectView()
		{
			// Passing false skips the whole fDisposing branch, so objects are never released from
			// the finalizer.
			Dispose(false);
		}


		public void Dispose()
		{
			// The flag makes repeated Dispose calls harmless, so OnReleaseObjects runs at most
			// once through this path.
			if (! m_fDisposed)
			{
				Dispose(true);
				GC.SuppressFinalize (this);
				m_fDisposed = true;
			}
		}


		//--- Access -----

		public TModelObject[] GetObjects()
		{
			TModelObject[] vObjectsArray;

			lock (m_vObjects)
			{
				// The copy is taken under the lock, so the caller gets a snapshot that a
				// concurrent Refresh cannot change mid-copy.
				vObjectsArray = m_vObjects.ToArray();				
			}

			return vObjectsArray;
		}


		public TModelObject[] GetObjects(int[] vnObjectIndices)
		{
			List<int> vIndicesList = new List<int>(vnObjectIndices.Length);
			vIndicesList.AddRange (vnObjectIndices);
			// Sorting before deduplication means the result follows list order, not the caller's
			// order; for example, {4, 1, 4} yields the objects at 1 and 4, in that order.
			vIndicesList.Sort();

			// Eliminate duplicates in array.
			int nLast = -1;

			for (int n = 0 ; n < vIndicesList.Count ; )
			{
				// After RemoveAt, the next element shifts into position n, so n only advances when
				// a new value is kept.
				if (vIndicesList[n] == nLast)
				{
					vIndicesList.RemoveAt (n);
				}
				else
				{
					nLast = vIndicesList[n];
					n++;
				}
			}


			// Now fill array of objects from indices.

			TModelObject[] vObjects = new TModelObject[vIndicesList.Count];

			// Indices are resolved against whatever list is current when the lock is taken, so
			// they must come from the same Refresh the caller displayed.
			lock (m_vObjects)  // Needed for m_vObjects.
			{
				for (int n = 0 ; n < vIndicesList.Count ; n++)
				{
					vObjects[n] = m_vObjects[vIndicesList[n]];
				}				
			}

			return vObjects;
		}


		public int  Count
		{
			get	
			{
				lock (m_vObjects)
				{
					return m_vObjects.Count;
				}
			}
		}


		public string  StatusLabel
		{
			get	{  return m_sStatusLabel;  }
		}


		public decimal  StatusValue
		{
			get	{  return m_nStatusValue;  }
		}


		public string  StatusCurrency
		{
			get	{  return m_sStatusCurrency;  }
		}


		public string  StatusValueDisplayString
		{
			get
			{
				// Without a label there is no display string, even when the status value is
				// nonzero.
				if (string.IsNullOrEmpty(m_sStatusLabel))
				{
					return null;
				}
				else
				{
					return Model.FormatCurrency(m_nStatusValue, m_sStatusCurrency);
				}
			}
		}
		

		public virtual string  BadgeText
		{
			get	{  return null;  }
		}


		public event EventHandler  Changed;


		public Model  Model
		{
			get	{  return m_aModel;  }
		}


		public ViewID  ViewID
		{
			get	{  return m_nViewID;  }
		}
		

		public TableLayout  TableLayout
		{
			get
			{
				// The layout is loaded once, on first access, and cached for the life of the view.
				if (m_aTableLayout == null)
				{
					m_aTableLayout = OnLoadTableLayout(m_nViewID);
				}

				return m_aTableLayout;
			}
		}


		public string  SortColumn
		{
			get
			{
				return m_sSortColumn;
			}
		}


		public TableSortOrder  SortOrder
		{
			get
			{
				return m_nSortOrder;
			}
		}


		public void  SetSortOrder (string sSortColumn, TableSortOrder nSortOrder)
		{
			// An unchanged column and order are ignored, so redundant calls neither re-sort nor
			// rewrite the stored settings.
			if (sSortColumn != m_sSortColumn || nSortOrder != m_nSortOrder)
			{
				m_sSortColumn = sSortColumn;
				m_nSortOrder = nSortOrder;

				// The comparer is rebuilt before Refresh so the new order is applied there.
				m_aComparer = _CreateComparer(sSortColumn, nSortOrder);
				
				TableSettings.SetTableSortColumn(m_nViewID, m_sSortColumn);
				TableSettings.SetTableSortOrder(m_nViewID, m_nSortOrder);

				Refresh ();
			}
		}


		public virtual TableScrollPosition  DefaultScrollPosition
		{
			get	{  return TableScrollPosition.Top;  }
		}


		
		public ReportDocument  CreateReport (int[] vnObjectIndices)
		{
			bool fAllObjects = false;
			TModelObject[] vObjects;

			// A null array selects the whole list, which also adds the status block in
			// OnFillReport.
			if (vnObjectIndices == null)
			{
				vObjects = this.GetObjects();
				fAllObjects = true;
			}
			else
			{
				vObjects = GetObjects(vnObjectIndices);
			}

			ModelDocument  aReport = this.OnCreateReportDocument();
			this.OnFillReport (aReport, vObjects, fAllObjects);

			return aReport;
		}


		protected void  Refresh ()
		{
			// The whole rebuild runs under one lock, so readers never see a cleared, half-filled
			// or unsorted list. Changed is raised only after the lock is released.
			lock (m_vObjects)
			{
				OnReleaseObjects (m_vObjects);
				m_vObjects.Clear();

				OnProvideObjects (m_vObjects);

				if (m_aComparer != null)
				{
					m_vObjects.Sort (m_aComparer);
				}
				else
				{
					OnSortObjects (m_vObjects);
				}

				// The status is computed from the freshly provided and sorted objects.
				OnProvideStatus (m_vObjects, out m_sStatusLabel, out m_nStatusValue, out m_sStatusCurrency);
			}

			OnChanged (EventArgs.Empty);
		}


		//--- Protected Methods ----

		protected virtual void Dispose(bool fDisposing)
		{
			if (fDisposing)
			{
				// The objects are released under the same lock Refresh uses, then the model and UI
				// delegate references are dropped.
				lock (m_vObjects)
				{
					OnReleaseObjects (m_vObjects);
					m_vObjects.Clear();
				}

				m_aModel = null;
				m_fnInvokeUI = null;
			}
		}


		protected virtual void OnReleaseObjects (List<TModelObject> vObjects)
		{
		}


		protected virtual void OnProvideStatus (ICollection<TModelObject> vObjects, out string sStatusLabel, out decimal nStatusValue, out string sStatusCurrency)
		{
			sStatusLabel = null;
			nStatusValue = 0m;
			sStatusCurrency = null;
		}


		protected virtual void OnSortObjects (List<TModelObject> vObjects)
		{
			// This falls back to the objects' own default ordering and runs only when no column
			// comparer exists.
			vObjects.Sort();
		}


		protected virtual TableLayout  OnLoadTableLayout (ViewID nViewID)
		{
			// By default the layout is loaded for all account types.
			return TableLayout.Load (nViewID, AcctTypes.All);
		}


		protected virtual ModelDocument  OnCreateReportDocument()
		{
			return m_aModel.CreateReportDocument (m_nViewID, null);
		}


		protected virtual void OnFillReport(ModelDocument aReport, TModelObject[] vObjects, bool fAllObjects)
		{
			// The table snippet lists the objects in the order given, which is list order after
			// sorting and deduplication.
			ReportSnippet  aTable = this.TableLayout.CreateReportSnippet (m_aModel.Settings, vObjects);
			aReport.AddSnippet (aTable);

			// The status line describes the whole list, so a report of a selection gets only the
			// table.
			if (fAllObjects)
			{
				ReportDictionary  aStatusDict = new ReportDictionary();
				aStatusDict.TopMargin = 40;
				aStatusDict.AddItem (m_sStatusLabel, this.StatusValueDisplayString);

				aReport.AddSnippet (aStatusDict);
			}
		}


		protected virtual void OnChanged(EventArgs aArgs)
		{
			// Copying the handler to a local keeps an unsubscribe between the check and the call
			// from nulling it. The call itself is passed to m_fnInvokeUI to run.
			EventHandler aChanged = this.Changed;
			if (aChanged != null)
			{
				m_fnInvokeUI (delegate { aChanged (this, aArgs); });
			}
		}


		private static ModelObjectComparer<TModelObject>  _CreateComparer (string sSortColumn, TableSortOrder nSortOrder)
		{
			// ("Name", Descending) gives a comparer with descending set to true; a null column or
			// Unordered gives null, which leaves ordering to OnSortObjects.
			if (sSortColumn != null && nSortOrder != TableSortOrder.Unordered)
			{
				return new ModelObjectComparer<TModelObject> (sSortColumn, nSortOrder == TableSortOrder.Descending);
			}
			else
			{
				return null;
			}
		}


		//--- Fields -----

		private List<TModelObject> m_vObjects = new List<TModelObject>();

		private Model m_aModel;
		private InvokeUI m_fnInvokeUI;
		private ViewID m_nViewID;

		private bool m_fDisposed = false;
		private string m_sStatusLabel = null;
		private decimal m_nStatusValue = 0m;
		private string m_sStatusCurrency = null;
		private TableLayout m_aTableLayout = null;
		private string m_sSortColumn = null;
		private TableSortOrder m_nSortOrder = TableSortOrder.Unordered;
		private ModelObjectComparer<TModelObject> m_aComparer = null;
	}
}
