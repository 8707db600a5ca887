/*
 * Binds a list of update items to rows that show a package name, a status and an update button.
 * Row views are recycled through a holder kept in each view's Tag. Button clicks go back to the
 * owning update activity along with the clicked button.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

using Gemini.Activities;
using Gemini.Exceptions;

namespace Gemini.Installer
{
    public class UpdateAdapter : ArrayAdapter
    {
        private readonly int _layoutResourceId;
        private readonly List<UpdateItem> _data;
        private readonly LayoutInflater _inflater;
        /// <summary>
        /// One slot per data item, filled with nulls so that GetView can assign by position. The
        /// list is sized once, so the data must not grow after construction.
        /// </summary>
        private readonly List<View> _views;
        private readonly UpdateActivity _activity;

        public UpdateAdapter(LayoutInflater inflater, UpdateActivity activity, int layoutResourceId, List<UpdateItem> data) : base(activity, layoutResourceId, data)
        {
            _inflater = inflater;
            _layoutResourceId = layoutResourceId;
            _data = data;
            _activity = activity;

            _views = new List<View>();

            for (var i = 0; i < data.Count; i++) {
                _views.Add(null);
            }
        }

        /// <summary>
        /// A fresh view gets a holder and a click handler once, and recycled views reuse both. Only
        /// the texts and the holder's Tag are bound again for the item at this position.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            UpdateDisplayContainer holder = null;

            View view = convertView;

            if (view == null)
            {
                view = _inflater.Inflate(_layoutResourceId, null);
                _views[position] = view;

                holder = new UpdateDisplayContainer();
                holder.PackageNameView = view.FindViewById<TextView>(Resource.Id.package_name);
                holder.StatusView = view.FindViewById<TextView>(Resource.Id.status_text);
                holder.UpdateButton = view.FindViewById<Button>(Resource.Id.update_button);
                holder.UpdateButton.Click += (sender, e) => _activity.OnUpdateButtonClicked(holder.UpdateButton);

                view.Tag = holder;
            }
            else
            {
                _views[position] = view;
            }


            holder = (UpdateDisplayContainer)view.Tag;
            UpdateItem itemData = _data[position];
            holder.PackageNameView.Text = itemData.PackageText;
            holder.StatusView.Text = itemData.StatusText;
            // Stores the bound item on the holder, so a recycled holder refers to the data of its
            // current row.
            holder.Tag = itemData;
            return view;
        }
    }

    /// <summary>
    /// Derives from Java.Lang.Object because View.Tag holds only Java objects.
    /// </summary>
    public class UpdateDisplayContainer : Java.Lang.Object
    {
        public TextView PackageNameView;
        public TextView StatusView;
        public Button UpdateButton;
        public object Tag;

    }
}
