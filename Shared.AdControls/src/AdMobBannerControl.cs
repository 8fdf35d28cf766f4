/*
 * Xamarin.Forms view holding a bindable ad unit identifier; showing and hiding only raise events,
 * leaving the actual work to subscribers.
 */
using System;
using Xamarin.Forms;
namespace Shared.AdControls
{
    public class AdMobBannerControl : View
    {
        public event EventHandler OnBannerShown;
        public event EventHandler OnBannerHidden;

        /// <summary>
        /// Defaults to null and binds one way, so source changes flow in but never back.
        /// </summary>
        public static readonly BindableProperty AdUnitIdProperty = 
                BindableProperty.Create(
                    propertyName: "AdUnitId", 
                    returnType: typeof(string), 
                    declaringType: typeof(AdMobBannerControl), 
                    defaultValue: default(string),
                    defaultBindingMode: BindingMode.OneWay);

        public string AdUnitId
        {
            get => (string)GetValue(AdUnitIdProperty);
            set => SetValue(AdUnitIdProperty, value);
        }

        public void ShowBanner()
        {
            // Event args are null, so handlers must not dereference them.
            OnBannerShown?.Invoke(this, null);
        }

        public void HideBanner()
        {
            OnBannerHidden?.Invoke(this, null);
        }
    }
}
