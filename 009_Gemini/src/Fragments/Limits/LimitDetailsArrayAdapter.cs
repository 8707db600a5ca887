/*
 * A ListView adapter that shows a list of Limit objects as rows, each with a title and a value
 * text. Rows change only through Add, which replaces the whole list and tells the ListView to
 * redraw. GetView inflates a row layout only when no recycled row is handed in, and caches its two
 * text views in a holder stored on the row's Tag. The title format is picked from the kind of loss
 * threshold the limit is, then filled in with the limit's name.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Gemini.Models;
using Java.Lang;
using System;
using System.Collections.Generic;



namespace Gemini.Fragments.Limits
{
    public class LimitDetailsArrayAdapter : BaseAdapter
   {
      #region Constructor

      public LimitDetailsArrayAdapter(Context context)
      {
         _context = context;
         _lossValues = new List<Limit>();
      }

      #endregion

      #region ViewHolder

      /// <summary>
      /// Derives from Java.Lang.Object because View.Tag only holds Java objects.
      /// </summary>
      private class ViewHolder : Java.Lang.Object
      {
         public TextView Title { get; set; }
         public TextView Value { get; set; }
      }
      #endregion

      #region Inherited members
      public override Java.Lang.Object GetItem(int position)
      {
         return null;
      }

      public override long GetItemId(int position)
      {
          // The id is just the row position, so ids refer to whatever list the last Add supplied.
          return position;
      }

      public override int Count
      {
         get
         {
            return _lossValues.Count;
         }
      }

      public override View GetView(int position, View convertView, ViewGroup parent)
      {
          ViewHolder holder;
         // A null convertView means the ListView has no recycled row to reuse, so a new one is
         // inflated and its holder built once.
         if (convertView == null)
         {
            convertView = LayoutInflater.From(_context).Inflate(Resource.Layout.limit_loss_details_threshold_list_row, null);

            holder = new ViewHolder();
            holder.Title = convertView.FindViewById<TextView>(Resource.Id.txt_view_loss_val_name);
            holder.Value = convertView.FindViewById<TextView>(Resource.Id.txt_view_loss_val_value);

            convertView.Tag = holder;
         }
         else
         {
            // A recycled row already carries the holder that was attached when it was first
            // inflated.
            holder = convertView.Tag as ViewHolder;
         }

         Limit lossThreshold = _lossValues[position];
         string titelFormat;
         // The checks run in order and the first match wins; a limit matching none of the three
         // gets the component title.
         if (lossThreshold.IsLossThresholdTotal())
         {
            titelFormat = _context.Resources.GetString(Resource.String.misc_threshold_title_total);
         }
         else if (lossThreshold.IsLossThresholdOrl())
         {
            titelFormat = _context.Resources.GetString(Resource.String.misc_orl_title);
         }
         else if (lossThreshold.IsLossThresholdFiber())
         {
            titelFormat = _context.Resources.GetString(Resource.String.misc_threshold_title_loss_per_fiber);
         }
         else
         {
            titelFormat = _context.Resources.GetString(Resource.String.misc_component_title);
         }
         // The name is passed as the only format argument, so it shows up only if the chosen
         // resource string has a {0} placeholder.
         holder.Title.Text = string.Format(titelFormat, lossThreshold.Name);
         holder.Value.Text = lossThreshold.Description;

         return convertView;
      }

      #endregion

      #region Rows

      /// <summary>
      /// Shows the given loss thresholds in place of the current rows.
      /// </summary>
      public void Add(IList<Limit> lossValues)
      {
         // Clearing first makes Add a replace rather than an append; a null list leaves the
         // adapter empty.
         _lossValues.Clear();
         foreach (var lossValue in lossValues ?? new List<Limit>())
         {
            _lossValues.Add(lossValue);
         }
         // Makes the ListView read Count again and rebuild the visible rows.
         NotifyDataSetChanged();
      }

      #endregion

      #region Fields
      /// <summary>
      /// The reference is readonly; the contents change only in Add.
      /// </summary>
      readonly IList<Limit> _lossValues;
      readonly Context _context;
      #endregion
   }
}
