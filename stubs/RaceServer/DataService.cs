// Stand-in for the game's race simulation (the race server's library is not here): where the
// simulation's tools read their JSON data, and the game's binder they were given.
public static class DataService
{
    public static string JSONFolder = "JSON/";

    public static object Binder;
}
