/*
 * An AppCompat activity base that republishes resume, pause and destroy as events. It also runs at
 * most one runtime permission request at a time, reporting the result as a single bool. The
 * pending callback field ties CheckPermission to OnRequestPermissionsResult.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content.PM;
using Android.Support.V4.App;
using Android.Support.V4.Content;

using Permission = Android.Content.PM.Permission;

namespace Dratavo.Media.Common.Android
{
	[Activity]
	public class MediaActivity : global::Android.Support.V7.App.AppCompatActivity
	{
		/// <summary>
		/// Results with any other request code are passed to the base class.
		/// </summary>
		private const int PERMISSION_REQ_CODE = 1337;

		#region Events

		public delegate void OnResumeEvent();

		public event OnResumeEvent OnActivityResume;

		public delegate void OnPauseEvent();

		public event OnPauseEvent OnActivityPause;

		public delegate void OnDestroyEvent();

		public event OnDestroyEvent OnActivityDestroy;

		#endregion


		/// <summary>
		/// This is non-null only while a system permission dialog is outstanding.
		/// </summary>
		private PermissionRequestCallback _callback;

		public MediaActivity()
		{

		}

		#region Overrides

		protected override void OnResume()
		{
			// Each lifecycle event fires after the base call, so handlers see the activity already
			// in that state.
			base.OnResume();

			if (OnActivityResume != null)
				OnActivityResume();
		}

		protected override void OnPause()
		{
			base.OnPause();

			if (OnActivityPause != null)
				OnActivityPause();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (OnActivityDestroy != null)
				OnActivityDestroy();
		}

		#endregion

		#region Permission

		public delegate void PermissionRequestCallback(bool success);

		/// <summary>
		/// Only permissions not yet granted are requested. For example, if two of three are
		/// granted, the dialog asks for just the third. An empty array reports success immediately.
		/// </summary>
		public void CheckPermission(string[] permissions, PermissionRequestCallback callback)
		{
			if (_callback != null)
				throw new Exception("Permission Check already in progress. Only one permission check can be performed at a time. If multiple permissions should be checked, pass them all in at once.");

			try
			{
				var neededPermissions = new List<string>();

				foreach (var permission in permissions)
				{
					if (ContextCompat.CheckSelfPermission(this, permission) != Permission.Granted)
						neededPermissions.Add(permission);
				}

				if (neededPermissions.Count > 0)
				{
					ActivityCompat.RequestPermissions(this, neededPermissions.ToArray(), PERMISSION_REQ_CODE);

					// The callback is stored only after the request is issued; if issuing throws,
					// the field stays null.
					_callback = callback;
				}
				else
				{
					_callback = null;
					// When nothing is missing, the callback runs synchronously before this method
					// returns.
					callback(true);
				}
			}
			catch(Exception ex)
			{
				Logger.Error("Failed to determine permission.", ex);
				// Any failure while checking or requesting is reported to the caller as denial.
				callback(false);
			}
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
		{
			if (requestCode == PERMISSION_REQ_CODE)
			{
				var isGranted = grantResults.Length > 0;

				// Every permission must be granted. An empty result array, as happens when the
				// request is interrupted, counts as denied.
				for (var i = 0; i < grantResults.Length; i++)
				{
					var res = grantResults[i];

					if (res != Permission.Granted)
					{
						isGranted = false;
						break;
					}
				}

				// Cleared before invoking, so the callback can start a new check without hitting
				// the "in progress" exception. An instance recreated while the request was shown
				// has no callback to answer.
				var callback = _callback;
				_callback = null;
				callback?.Invoke(isGranted);
			}
			else
				base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}

		#endregion
	}
}
