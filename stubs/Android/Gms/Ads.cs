// Stand-in for the host: Google Mobile Ads (an ad view that loads nothing); not part of the app.
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Gms.Ads
{
    public class AdView : View
    {
        public AdView(Context context) : base(context) { }
        public AdView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public void LoadAd(AdRequest request) { }
    }

    public class AdRequest : Java.Lang.Object
    {
        AdRequest() { }

        public class Builder : Java.Lang.Object
        {
            public AdRequest Build() => new AdRequest();
        }
    }
}
