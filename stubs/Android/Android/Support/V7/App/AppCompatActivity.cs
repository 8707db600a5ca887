// Stands in for the support library's Android.Support.V7.App.AppCompatActivity, which callers import: a
// FragmentActivity with the action bar.
namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
    }
}
