/*
 * A game screen whose loading only defers to its base.
 */
namespace Game
{
    public class MenuOverlay : GameScreen
    {
        public override void LoadContent()
        {
            base.LoadContent();
        }
    }
}
