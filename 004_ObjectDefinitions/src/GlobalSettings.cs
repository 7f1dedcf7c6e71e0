namespace Object_Definitions
{
    public class GlobalSettings
    {
        public GlobalSettings()
        {
        }

        // The expected physics scale.
        public const float PhysicsScale = 10.0f;
    }
}
