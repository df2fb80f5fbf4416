public static partial class Scenes
{
    static void BuildPool()
    {
        Common();
    }
}
