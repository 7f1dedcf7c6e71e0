using System.Linq;
using Microsoft.Xna.Framework.Content;
using NewtonLevel;
using NewtonLevelData;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The shipped levels, loaded from the built content as the game loads them.
    /// </summary>
    public class LevelContentTests
    {
        const float kDt = 1.0f / 60.0f;

        [Fact]
        public void EveryStageLoadsAndStartsPlay()
        {
            GraphicsThread.Run(Game =>
            {
                ContentManager Content = new ContentManager(Game.Services, "Content");
                for (int Location = 0; Location < 4; Location++)
                {
                    for (int Stage = 0; Stage < 5; Stage++)
                    {
                        string Name = string.Format("Level_{0}_{1}", Location + 1, Stage + 1);
                        LevelData Data = Content.Load<LevelData>("Levels\\" + Name);
                        Level Level = new Level();
                        Level.Load(Name, Content, Game.GraphicsDevice, (Level.LevelType)Location, Stage, Amount => { });

                        Assert.NotEmpty(Level.Portals);
                        Assert.Equal(Data.Portals.Count, Level.Portals.Count);
                        Assert.Equal(Data.Objects.Select(Object => Object.TypeID), Level.Objects.Select(Object => Object.ObjectDefinition.ID));
                        Assert.Equal(Data.Inventory.Values.Sum(Count => Count < 0 ? 1 : Count), Level.AvailableObjects.Count(Item => Item != null));
                        Assert.All(Level.Connectors, Rope => Assert.NotNull(Rope.Path.ConnectedBody2));
                        Assert.True(Level.GetProgress() < 1);

                        // The first enemy comes when the level says; meanwhile what was placed
                        // stays put and every rope holds.
                        float Time = 0;
                        while (Level.Enemies.Count == 0 && Time < Data.DelayBeforeSpawning + 1)
                        {
                            Level.Update(kDt, false);
                            Time += kDt;
                        }
                        Assert.NotEmpty(Level.Enemies);
                        Assert.Equal(Data.Objects.Count, Level.Objects.Count);
                        Assert.Equal(Data.Connectors.Count, Level.Connectors.Count);
                        Assert.False(Level.LevelCompleted || Level.LevelFailed, Name);
                        Level.Dispose();
                    }
                }
            });
        }
    }
}
