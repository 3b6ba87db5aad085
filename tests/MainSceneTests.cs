using UnityEngine;
using Xunit;

namespace Tests
{
    public class MainSceneTests
    {
        [Fact]
        public void MainSceneRunsTenSecondsWithNoInputAndNoError()
        {
            using var host = new TestHost("SCN_Main");
            host.Run("wait 10");

            Assert.Empty(host.Errors);
            Assert.Equal(Variables.StageState.Zygote, GameManager.instance.stageState);
            Assert.False(Cursor.visible);
            Assert.Equal(CursorLockMode.Confined, Cursor.lockState);
        }
    }
}
