/*
 * Lets the user choose which view opens first and how often location updates run, saving both with
 * the helper's Vsaveset and reading them back with Vretrieveset. OnCreate binds the layout's
 * controls and wires the radio and seek bar handlers, then calls SetToggle to restore the stored
 * choices. The radio buttons write "0", "1" or "2" under ViewSetting. The seek bar step maps to
 * milliseconds as step * 6900 + 30000, and SetToggle turns a stored interval back into a step.
 * Leaving by destroy or back marks GPSUpdate and runs VcheckConsistency.
 */
using Android.App;
using Android.Widget;
using Android.OS;
using System;
using AndroidX.Core.Content;

namespace AlvaVel.Common
{
	[Activity(Label = "@string/app_name", MainLauncher = false, Theme = "@style/Theme.MyTheme")]
	class SettingLocation : Activity
    {
		TextView GPSSec;
		SeekBar seekBarGPS;
		RadioButton Web_View;
		RadioButton Artikel_View;
		RadioButton Start_View;

		public static bool SpeachOn { get; set; } = false;
		/// <summary>
		/// One helper instance does all of this screen's setting reads and writes.
		/// </summary>
		Helpers.utilitys _util = new Helpers.utilitys();
		protected override async void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
            
			SetContentView(Resource.Layout.settingsLocation);
			GPSSec = FindViewById<TextView>(Resource.Id.GPSSec);
			seekBarGPS = FindViewById<SeekBar>(Resource.Id.seekBarGPS);
			Web_View = FindViewById<RadioButton>(Resource.Id.Web_View);
			Artikel_View = FindViewById<RadioButton>(Resource.Id.Artikel_View);
			Start_View = FindViewById<RadioButton>(Resource.Id.Start_View);
            
            // Progress changed listener for seek bar
			seekBarGPS.ProgressChanged += new EventHandler<SeekBar.ProgressChangedEventArgs> ( GPSBarChanged );
			Web_View.Click += Click_WebView;
			Artikel_View.Click += Click_Artikel_View;
			Start_View.Click += Click_Start_View;

			// Without fine-location permission the slider is disabled, but SetToggle still shows
			// the stored interval.
			if( ContextCompat.CheckSelfPermission( this,
                                                   Android.Manifest.Permission.AccessFineLocation ) != Android.Content.PM.Permission.Granted)
			{
				// Permission is denied, therefor disable
				seekBarGPS.Enabled = false;
			}
            
			await SetToggle(); 
		}
		/// <summary>
		/// Each radio handler saves its code first, then unchecks the other two by hand so exactly
		/// one option stays checked.
		/// </summary>
		async void Click_Start_View(object sender, EventArgs e)
		{
			await _util.Vsaveset("ViewSetting", "2");
			Start_View.Checked = true;
			Web_View.Checked = false;
			Artikel_View.Checked = false;
		}
		async void Click_Artikel_View(object sender, EventArgs e)
		{
			// Set ArtikelViewer
			await _util.Vsaveset("ViewSetting", "1");
			Artikel_View.Checked = true;
			Web_View.Checked = false;
			Start_View.Checked = false;            
		}
		async void Click_WebView(object sender, EventArgs e)
		{
			// Set WebPageLoad
			await _util.Vsaveset("ViewSetting", "0");
			Web_View.Checked = true;
			Artikel_View.Checked = false;
			Start_View.Checked = false;              
		}
		/// <summary>
		/// Runs on every progress change, including when SetToggle sets Progress to a new step, so
		/// restoring the screen can write the settings again.
		/// </summary>
		private async void GPSBarChanged(object sender, SeekBar.ProgressChangedEventArgs e)
		{
			double Progress= e.Progress;
			double ProgressSec = 0;
			double calcMin = 0;
			double calcSec = 0;
			double calcProgressSec = 0;
			String min_sec = "";
			String UTime = " Sekunden";
			// Step 0 gives 30000 ms and each step adds 6900 ms, so step 10 gives 99000 ms.
			ProgressSec = ( Progress * 6900 + 30000 );                
			// Intervals from 60000 ms upward are shown as minutes and seconds; shorter ones are
			// shown as whole seconds.
			if ( ProgressSec > 59999 )
			{
				UTime = " Minuten";
				// For 99000 ms, calcMin is 1.65 and calcSec is 99 / 60 = 1 by integer division.
				// The remaining 0.65 becomes 0.39, and times 100 gives 39, so the label reads "1
				// Min. 39 Sek.".
				calcMin = ( ProgressSec / 1000 / 60 );
				calcProgressSec = Convert.ToInt32 ( ( Math.Abs(ProgressSec) / 1000 ) );
				calcSec = ( Convert.ToInt32( calcProgressSec ) / 60 );
				calcMin = calcMin - Convert.ToDouble(calcSec);
				calcMin = (calcMin / 100) * 60;

				min_sec = calcSec.ToString() 
					+ " Min. " 
					+ Convert.ToInt32 ( ( calcMin * 100 ) ).ToString() 
					+ " Sek.";
			}
			else
			{
				UTime = " Sekunden";
				calcSec = Math.Abs(ProgressSec / 1000 );
				min_sec = Convert.ToInt32( calcSec ).ToString() + UTime;
			}
			GPSSec.Text = min_sec;
            
			await _util.Vsaveset( "UpdateIntervalInMilliseconds", ProgressSec.ToString() );
			// The fastest interval is saved as a third of the chosen one, for example 33000 for
			// 99000, and both flags are set to "1" after every slider move.
			await _util.Vsaveset( "FastestUpdateIntervalInMilliseconds", (ProgressSec / 3).ToString() );
			await _util.Vsaveset( "LSUpdate", "1" );
			await _util.Vsaveset( "GPSUpdate", "1" );
		}

		public async System.Threading.Tasks.Task<bool> SetToggle()
		{
			double Progress = 0.0;
			double calcSec = 0;
			double calcMin = 0;
			double calcProgressSec = 0;
			String min_sec = "";
			String UTime = " Sekunden";
			string ViewSetting =  "0";
            
			// A missing ViewSetting falls back to "0", the web view option.
			var _ViewSetting = await _util.Vretrieveset( "ViewSetting" );
			if ( _ViewSetting != null )
			{
				ViewSetting = _ViewSetting;
			}
			else
			{
				ViewSetting = "0";
			}
			// The three checks run in order, so if the stored text held more than one code the
			// last match would win.
			if ( ViewSetting.Contains("0") ) 
			{ 
				Web_View.Checked = true;
				Artikel_View.Checked = false;
				Start_View.Checked = false;              
			}
			if ( ViewSetting.Contains("1") ) 
			{ 
				Artikel_View.Checked = true;
				Web_View.Checked = false;
				Start_View.Checked = false;              
			}
			if ( ViewSetting.Contains("2") ) 
			{ 
				Start_View.Checked = true;
				Web_View.Checked = false;
				Artikel_View.Checked = false;              
			}

			string _UpdateIntervalInMilliseconds = "";
			string _AdmLi = "";
			var DeviceAdmLi = await _util.Vretrieveset( "ADMLicense" );
			if ( DeviceAdmLi != null )
			{
				_AdmLi =  DeviceAdmLi.ToString();
			}
			var DeviceSetting = await _util.Vretrieveset( "UpdateIntervalInMilliseconds" );
			if ( DeviceSetting != null )
			{
				_UpdateIntervalInMilliseconds =  DeviceSetting;
			}
			else
			{
				// On first run this stores a 720000 ms interval with a fastest interval of 180000,
				// a quarter, whereas slider moves save a third.
				await _util.Vsaveset( "UpdateIntervalInMilliseconds", "720000" );
				await _util.Vsaveset( "FastestUpdateIntervalInMilliseconds", "180000" );
				_UpdateIntervalInMilliseconds = "720000";
				DeviceSetting = "720000";
			}
            
			int storedInterval = 60000;

			if ( DeviceSetting != null )
			{
				// The stored interval must be an integer string, or Convert.ToInt32 throws.
				storedInterval = Convert.ToInt32 ( _UpdateIntervalInMilliseconds );
			}
			else
			{
				FinishAndRemoveTask();
				Finish();
			}
            
			// Integer division truncates: 720000 maps exactly to step 100, while 60000 maps to
			// step 4, which the slider formula reads as 57600 ms.
			int sliderStep = ( storedInterval - 30000 ) / 6900;

			Progress = storedInterval;
			if(storedInterval > 59999) {
                
				UTime = " Minuten";
				calcMin = ( Progress / 1000 / 60 );
				calcProgressSec = Convert.ToInt32 ( ( Math.Abs(Progress) / 1000 ) );
				calcSec = ( Convert.ToInt32( calcProgressSec ) / 60 );
				calcMin = calcMin - Convert.ToDouble(calcSec);
				calcMin = (calcMin / 100) * 60;

				min_sec = calcSec.ToString() 
					+ " Min. " 
					+ Convert.ToInt32 ( ( calcMin * 100 ) ).ToString() 
					+ " Sek.";
			}
			else
			{
				UTime = " Sekunden";
				calcSec = Math.Abs(Progress / 1000 );
				min_sec = Convert.ToInt32( calcSec ).ToString() + UTime;
			}
            
			seekBarGPS.Progress = sliderStep;
			// The label shows the stored value itself, not the value its truncated step stands
			// for.
			GPSSec.Text = min_sec;

			return true;
		}
		protected override async void OnDestroy()
		{
			base.OnDestroy();
            
			await _util.Vsaveset( "GPSUpdate", "1" );
			await _util.VcheckConsistency(true);
		}
		public override async void OnBackPressed()
		{
			// The consistency check here runs on this new helper rather than on _util.
			Helpers.utilitys Util = new Helpers.utilitys();
			await _util.Vsaveset( "GPSUpdate", "1" );
			await Util.VcheckConsistency(true);
			FinishAndRemoveTask();
			Finish();
			base.OnBackPressed();
		}
	}
}
