// EndingScene: the timeline activates EndCredits when the ending has played (here `activate EndCredits`).
using UnityEngine;
using static Host.Scenes.SceneBuilder;

namespace Host.Scenes
{
    public static class EndingScene
    {
        public static void Build()
        {
            GameObject credits = Make("EndCredits");
            credits.AddComponent<LoadMainMenuOnEnable>();
            credits.SetActive(false);
        }
    }
}
