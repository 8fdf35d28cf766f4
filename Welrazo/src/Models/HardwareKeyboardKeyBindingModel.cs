/*
 * Binds one hardware key code, on a normal or long press, to an action.
 */
using Welrazo.Enums;

namespace Welrazo.Models
{
  public class HardwareKeyboardKeyBindingModel
  {
    public HardwareKeyboardAction Action { get; set; }
    public string ActionKeycode { get; set; }
    public bool IsLongPress { get; set; }
  }
}
