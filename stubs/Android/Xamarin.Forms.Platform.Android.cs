// Stand-in for the Android host: the Xamarin.Forms.Platform.Android types the Android parts call.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }

        global::Android.Views.View View { get; }

        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public global::Android.Views.View View => this;

        public void SetElement(TElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            }
            Element = element;
            if (element != null)
            {
                element.PropertyChanged += OnElementPropertyChanged;
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
        }

        void IVisualElementRenderer.SetElement(VisualElement element)
        {
            SetElement((TElement)element);
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
            {
                RemoveView(Control);
            }
            Control = control;
            AddView(control);
        }
    }

    /// <summary>
    /// Stands for an element whose type has no renderer of its own.
    /// </summary>
    public class DefaultRenderer : VisualElementRenderer<VisualElement>
    {
        public DefaultRenderer(Context context) : base(context)
        {
        }
    }

    public static class Platform
    {
        private static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> Renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        /// <summary>
        /// Android's platform gives every element of the shown application a renderer; the
        /// stand-in makes it when it is first asked for. Elements not shown have none.
        /// </summary>
        public static IVisualElementRenderer GetRenderer(VisualElement bindable)
        {
            if (Renderers.TryGetValue(bindable, out var renderer))
            {
                return renderer;
            }
            Element element = bindable;
            while (element != null && !(element is Application))
            {
                element = element.Parent;
            }
            return element != null ? CreateRenderer(bindable) : null;
        }

        public static void SetRenderer(VisualElement bindable, IVisualElementRenderer value)
        {
            Renderers.Remove(bindable);
            Renderers.Add(bindable, value);
        }

        /// <summary>
        /// Builds the renderer registered for the element's type (with [assembly: ExportRenderer]),
        /// or a DefaultRenderer, and gives it the element.
        /// </summary>
        public static IVisualElementRenderer CreateRenderer(VisualElement element)
        {
            return CreateRendererWithContext(element, Forms.Context);
        }

        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context)
                ?? new DefaultRenderer(context);
            renderer.SetElement(element);
            SetRenderer(element, renderer);
            return renderer;
        }
    }

    public static class ResourceManager
    {
        /// <summary>
        /// Ignores the name and returns a new blank Drawable, unlike Xamarin.Forms, which looks the
        /// named drawable up among the app's resources.
        /// </summary>
        public static Drawable GetDrawable(Context context, string name)
        {
            return new Drawable();
        }

        /// <summary>
        /// Ignores the resources and the name and gives an already completed task holding a 1×1
        /// ARGB_8888 bitmap, unlike Xamarin.Forms, which loads the named image resource.
        /// </summary>
        public static Task<Bitmap> GetBitmapAsync(Resources resource, string name)
        {
            return Task.FromResult(Bitmap.CreateBitmap(1, 1, Bitmap.Config.Argb8888));
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self)
        {
            return new global::Android.Graphics.Color((byte)(self.R * 255), (byte)(self.G * 255), (byte)(self.B * 255), (byte)(self.A * 255));
        }
    }

}
