public static partial class Scenes
{
    static void BuildBedroom()
    {
        Common();
    }
}
