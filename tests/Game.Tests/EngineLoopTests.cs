/*
 * Runs one engine frame and checks that a TutorialFollow3D pointer records the screen centre and
 * sits at half the target's offset from it.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The frame loop runs a first-commit script's Start and Update, as the engine would.
    public class EngineLoopTests
    {
        [Fact]
        public void TutorialPointerFollowsItsTargetFromTheScreenCentreAtHalfScale()
        {
            EngineHost.Reset();
            EngineHost.SetScreen(1024, 768);
            GameObject cameraObject = new GameObject("Main Camera");
            cameraObject.tag = "MainCamera";
            cameraObject.AddComponent<Camera>();
            GameObject target = new GameObject("mob");
            target.transform.position = new Vector3(1f, 2f, 10f);
            TutorialFollow3D pointer = new GameObject("pointer").AddComponent<TutorialFollow3D>();
            pointer.objectToFollow = target.transform;

            EngineHost.RunFrame();

            Vector3 onScreen = Camera.main.WorldToScreenPoint(target.transform.position);
            // On a 1024 by 768 screen the centre is (512, 384, 0), and the pointer's local
            // position is the target's screen point minus that centre, halved.
            Assert.Equal(new Vector3(512f, 384f, 0f), pointer.cameraOffset);
            Assert.Equal((onScreen - new Vector3(512f, 384f, 0f)) / 2f, pointer.transform.localPosition);
        }
    }
}
