/*
 * Slides a content view in from off-screen and back out along one edge, offset by its own size
 * plus a 60-unit margin. The edge is fixed at construction. SetBaseTranslation parks the view at
 * the hidden offset, and runs again whenever a positive size arrives while closed, because the
 * offset depends on Width and Height. OpenDialog raises the view in its parent Layout and animates
 * its translation to zero. CloseDialog animates it back to the offset, and a zero length falls
 * back to 300 ms.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FormsHelper.Controls
{
	public class AnimatedDialogBase  : ContentView
	{
		protected const int LayoutHideMargin = 60;

		protected const uint DefaultAnimationLength = 300;

		private HideDirection _hideDirection;

		private Layout _parent;

		private bool _isOpened;

		public bool IsOpened => _isOpened;

		public AnimatedDialogBase(HideDirection hideDirection = HideDirection.Right)
		{
			// A random direction is drawn once, so the dialog opens and hides along the same edge.
			_hideDirection = hideDirection == HideDirection.Random ? (HideDirection)new Random().Next((int)HideDirection.Down + 1) : hideDirection;

			SetBaseTranslation();

			_isOpened = false;
		}

		private void SetBaseTranslation()
		{
			switch (_hideDirection)
			{
				case HideDirection.Right:
					// With a Width of 320, the view sits 380 units to the right of its laid-out
					// position.
					TranslationX = Width + LayoutHideMargin;
					break;
				case HideDirection.Left:
					TranslationX = -Width - LayoutHideMargin;
					break;
				case HideDirection.Down:
				case HideDirection.Bottom:
				case HideDirection.DownToUp:
				case HideDirection.Y:
				// Every vertical choice, None included, hides the view below itself by its Height
				// plus the margin.
				case HideDirection.None:
					TranslationY = Height + LayoutHideMargin;
					break;
			}

		}

		protected override void OnParentSet()
		{
			base.OnParentSet();
			_parent = Parent as Layout;
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			if (width > 0 && height > 0 && !_isOpened)
			{
				_isOpened = false;
				SetBaseTranslation();
			}
		}

		public virtual async Task OpenDialog(uint animationLength, Easing easing = null)
		{
			if (animationLength == 0)
			{
				animationLength = DefaultAnimationLength;
			}

			// A second open while already open does nothing and returns at once.
			if (!_isOpened)
			{
				_isOpened = true;

				_parent?.RaiseChild(this);

				await this.TranslateTo(0, 0, animationLength, easing ?? Easing.CubicInOut);
			}
		}

		/// <summary>
		/// For callers that pass no length or name it defaultDurationMilliseconds or transitionTimeMs;
		/// runs the virtual overload, so overrides still apply.
		/// </summary>
		public Task OpenDialog(uint? defaultDurationMilliseconds = null, uint? transitionTimeMs = null)
		{
			return OpenDialog(defaultDurationMilliseconds ?? transitionTimeMs ?? 0, null);
		}

		public Task CloseDialog(uint? defaultDurationMilliseconds = null, uint? transitionTimeMs = null)
		{
			// Example: CloseDialog(transitionTimeMs: 500) closes over 500 ms, while no argument
			// gives 0, which becomes 300.
			return CloseDialog(defaultDurationMilliseconds ?? transitionTimeMs ?? 0, null);
		}

		public virtual async Task CloseDialog(uint animationLength, Easing easing = null)
		{
			if (animationLength == 0)
			{
				animationLength = DefaultAnimationLength;
			}

			// The flag is cleared before animating, so a size change during the slide re-parks the
			// view off-screen. A close is animated even when the dialog is already closed.
			_isOpened = false;

			switch (_hideDirection)
			{
				case HideDirection.Right:
					await this.TranslateTo(Width + LayoutHideMargin, 0, animationLength, easing ?? Easing.CubicInOut);
					break;
				case HideDirection.Left:
					await this.TranslateTo(-Width - LayoutHideMargin, 0, animationLength, easing ?? Easing.CubicInOut);
					break;
				case HideDirection.Down:
				case HideDirection.Bottom:
				case HideDirection.DownToUp:
				case HideDirection.Y:
				case HideDirection.None:
					await this.TranslateTo(0, Height + LayoutHideMargin, animationLength, easing ?? Easing.CubicInOut);
					break;
			}
		}
	}
}
