public static partial class Scenes
{
    static void BuildKitchen()
    {
        Common();
    }
}
