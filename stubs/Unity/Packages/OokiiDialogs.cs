// Stand-in for the Ookii.Dialogs asset (native Windows dialogs). The game only names the namespace in a `using`
// line, so it holds one empty marker type for the `using` to compile.
namespace Ookii.Dialogs
{
    public static class OokiiDialogsMarker { }
}
