// Stand-in for the bottom sheet binding (Java package com.calratix.bottomsheet, registered by
// Java/Interop as Calratix.BottomSheetActions): a dialog listing items; tapping one tells the listener
// the item's id and closes the sheet.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;

namespace Calratix.BottomSheetActions
{
	public class BottomSheet : Dialog
	{
		BottomSheet(Context context) : base(context) { }

		public class Builder
		{
			readonly Activity activity;
			readonly List<(int id, string title)> items = new List<(int, string)>();
			string title;
			IDialogInterfaceOnClickListener listener;

			public Builder(Activity activity) { this.activity = activity; }
			public Builder Title(string title) { this.title = title; return this; }
			public Builder Sheet(int id, Drawable icon, Java.Lang.ICharSequence text) { items.Add((id, text?.ToString())); return this; }
			public Builder Listener(IDialogInterfaceOnClickListener listener) { this.listener = listener; return this; }

			public BottomSheet Build()
			{
				var sheet = new BottomSheet(activity);
				sheet.SetTitle(title);
				var list = new LinearLayout(activity);
				foreach (var (id, text) in items)
				{
					var row = new TextView(activity) { Id = id, Text = text };
					row.Click += (s, e) =>
					{
						sheet.Dismiss();
						listener?.OnClick(sheet, id);
					};
					list.AddView(row);
				}
				sheet.SetContentView(list);
				return sheet;
			}
		}
	}
}
