public static partial class Scenes
{
    static void BuildPlayroom()
    {
        Common();
    }
}
