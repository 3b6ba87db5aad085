using Host.Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class HostCommandTests
    {
        /// <summary>A throwaway scene: a UIController's stage image under a parent, and an inactive object.</summary>
        static TestHost Start()
        {
            SceneManager.Register("CommandTestScene", () =>
            {
                GameObject ui = SceneBuilder.Make("UI");
                Image image = SceneBuilder.Add<Image>(SceneBuilder.Make("StageImage", ui.transform, 3f, 4f));
                var sprites = new[] { new Sprite { name = "Zygote" }, new Sprite { name = "FourCell" }, new Sprite { name = "Morula" } };
                SceneBuilder.Add<UIController>(ui, "_UIStageImage", image, "_StageSprites", sprites);
                SceneBuilder.Make("Hidden").SetActive(false);
            });
            return new TestHost("CommandTestScene");
        }

        [Fact]
        public void SendConvertsItsArgumentAndInspectFollowsAPath()
        {
            using TestHost host = Start();
            Assert.Empty(host.Run("send UI SetStageSprite 2"));
            var lines = host.Run("inspect UI/StageImage");
            Assert.StartsWith("UI/StageImage: active=true, position=(3.00, 4.00, 0.00), rotation=0", lines[0]);
            Assert.Contains("  Image: sprite=Morula, color=RGBA(1.000, 1.000, 1.000, 1.000)", lines);
        }

        [Fact]
        public void MissingOrInactiveTargetsPrintALineAndTheHostCarriesOn()
        {
            using TestHost host = Start();
            Assert.Equal(new[] { "no object: Nowhere", "no object: UI/Nowhere", "no method Fly on UI", "inactive object: Hidden",
                "bad command: send UI SetStageSprite two (The input string 'two' was not in a correct format.)", "unknown command: jump" },
                host.Run("inspect Nowhere\nsend UI/Nowhere Fly\nsend UI Fly\nsend Hidden Fly\nsend UI SetStageSprite two\njump"));
            Assert.Contains("frame=2", host.Run("step\nstatus")[0]);
        }
    }
}
