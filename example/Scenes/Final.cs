public static partial class Scenes
{
    static void BuildFinal()
    {
        Common();
    }
}
