using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Widget;
using Gemini.Adapters;
using Gemini.Shared;

namespace Gemini.Activities
{
    /// <summary>
    /// Lists the open source components the app uses with their licences, as the string arrays of
    /// tool names and licences give them, pair by pair.
    /// </summary>
    [Activity(Label = "Open Source Licenses", ParentActivity = typeof(PreferenceActivity), Theme = "@style/Gemini", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class OpenSourceLicensesActivity : BaseFragmentActivity
    {
        private ListView _licenseList;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var tools = Resources.GetStringArray(Resource.Array.open_source_tools);
            var licenseTexts = Resources.GetStringArray(Resource.Array.open_source_tool_licenses);
            var licenses = new List<OpenSourceLicense>();
            for (int i = 0; i < tools.Length && i < licenseTexts.Length; i++)
            {
                licenses.Add(new OpenSourceLicense(tools[i], licenseTexts[i]));
            }

            _licenseList = new ListView(this);
            _licenseList.Adapter = new OpenSourceLicensesAdapter(this, licenses);
            SetContentView(_licenseList);
        }
    }
}
