public static partial class Scenes
{
    static void BuildPlayground()
    {
        Common();
    }
}
