using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Database;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;

using Galvira.BotUtil;
using Galvira.FinModel;

namespace Galvira.Banking {
   /// <summary>
   /// This list adapter provides a list view of online trace records, showing the title
   /// and time stamp of each trace.
   /// </summary>
   internal class ViewTracesListAdapter : BaseAdapter {
      /// <summary>
      /// The inflater comes from the caller and is used to create new row views.
      /// </summary>
      private LayoutInflater m_aInflater;              // Specified Layout Inflater.
      private OnlineTraces m_vTraces;                  // Specified online trace records.

      /// <summary>
      /// Construct a Traces List Adapter for the given online traces and caller's Layout Inflater.
      /// </summary>
      internal ViewTracesListAdapter(LayoutInflater aInflater, OnlineTraces vTraces) {
         // The trace collection is held, not copied, so Count reflects later changes to it.
         m_aInflater = aInflater;
         m_vTraces = vTraces;
      }
      
      /// <summary>
      /// Get an Object at the specified position. Always null.
      /// </summary>
      public override Java.Lang.Object GetItem(int nPosition) {
         // Rows carry no Java object. Callers use GetTraceAt to reach the trace for a position.
         return null;
      }
      
      /// <summary>
      /// Get an Item ID at the specified position. Always zero.
      /// </summary>
      public override long GetItemId(int nPosition) {
         // Every row reports the same id, zero, so positions are the only way to tell rows apart.
         return 0;
      }
      
      /// <summary>
      /// Return false. The list is variable and the view positions are not stable.
      /// </summary>
      public override bool HasStableIds {
         get {
            return false;
         }
      }

      /// <summary>
      /// Get the number of items in the list.
      /// </summary>
      public override int Count { 
         get {
            // Counts the held trace collection directly, so later changes show up on the next
            // redraw.
            return m_vTraces.Count; 
         } 
      }
      
      /// <summary>
      /// Get an item view for drawing, a row in the traces list.
      /// </summary>
      public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView) {
         OnlineTrace aTrace = GetTraceAt(nPosition);

         // Recycled row views are reused, and only a missing one is inflated from the traces item
         // layout.
         if (aConvertView == null) {
            // Create a new item view from the Traces list item template.
            aConvertView = m_aInflater.Inflate(Resource.Layout.traces_item, aParentView, false);
         }

         // Find the standard list controls within the item view.
         TextView aTraceView = (TextView)aConvertView.FindViewById(Android.Resource.Id.Text1);
         TextView aDateView = (TextView)aConvertView.FindViewById(Android.Resource.Id.Text2);

         // The null checks let the item layout leave out either text view.
         if (aTraceView != null) {
            aTraceView.Text = aTrace.Title;
         }
         if (aDateView != null) {
            // The long date and long time are joined with a space, both formatted in the current
            // culture.
            aDateView.Text = aTrace.TimeStamp.ToLongDateString() + " " + aTrace.TimeStamp.ToLongTimeString();
         }
         
         return aConvertView;
      }
      
      /// <summary>
      /// Retrieve the OnlineTrace for the item at the specified position.
      /// </summary>
      public OnlineTrace GetTraceAt(int nPosition) {
         // Out-of-range positions, including negative ones, yield null instead of an exception.
         if (nPosition < 0 || nPosition >= m_vTraces.Count) {
            return null;
         }
         return m_vTraces[nPosition];
      }
      
   } // End class ViewTracesListAdapter.
} // End namespace Galvira.Banking.
