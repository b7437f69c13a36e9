namespace Peltafen.Compliance
{
    public class AppConsts
    {
        public const string DefaultTheme = "default";
    }
}
