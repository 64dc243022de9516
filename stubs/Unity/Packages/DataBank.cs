// Stand-in for the DataBank asset (a local database helper). The game only names the namespace in a `using`
// line, so it holds one empty marker type for the `using` to compile.
namespace DataBank
{
    public static class DataBankMarker { }
}
