/*
 * Animates a view's HeightRequest toward a target value frame by frame and exposes the end of the
 * animation as an awaitable task.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FormsHelper.FrameworkExtensions
{
  public static class AnimationExtensions
  {
    const int MillisecondsFor60FPS = 16;

    public static Task<bool> HeightRequestTo(this VisualElement view, double targetHeightRequest, uint length = 250, Easing easing = null)
    {
      if (easing == null)
      {
        easing = Easing.Linear;
      }

      var tcs = new TaskCompletionSource<bool>();

      var weakView = new WeakReference<VisualElement>(view);
      // The animation starts from Height, the laid-out size, not from the current HeightRequest.
      // The task's result is Commit's cancelled flag, so true means the animation was interrupted.
      new Animation(currentFrameHeightRequest =>
      {
        if (weakView.TryGetTarget(out var animatedViewElement))
        {
          animatedViewElement.HeightRequest = currentFrameHeightRequest;
        }
      }, view.Height, targetHeightRequest, easing)
      .Commit(view, "HeightRequestTo",
      length: length,
      easing: easing,
      rate: MillisecondsFor60FPS,
      finished: (finalValue, cancelled) => tcs.TrySetResult(cancelled));

      return tcs.Task;
    }
  }
}
