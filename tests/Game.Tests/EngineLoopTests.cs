/*
 * Checks that CoroutineAssistant runs a coroutine yielding on WaitLoadSequence.Load and resumes it
 * only after the load ends: it is unfinished after 0.9 simulated seconds, done within the RunUntil
 * limit of 20, and a CoroutineAssistant object is in the scene.
 */
using System.Collections;
using Stubs.Engine;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class EngineLoopTests : EngineTest
    {
        [Fact]
        public void AssistedCoroutineWaitsForTheLoadSequenceBeforeGoingOn()
        {
            var sequence = new GameObject("Sequence").AddComponent<WaitLoadSequence>();
            bool finished = false;
            IEnumerator Run()
            {
                yield return sequence.Load();
                finished = true;
            }

            CoroutineAssistant.AssistCoroutine(Run());
            EngineLoop.RunSeconds(0.9f);
            Assert.False(finished);
            Assert.True(EngineLoop.RunUntil(() => finished, 20));
            Assert.NotNull(GameObject.Find("CoroutineAssistant"));
        }
    }
}
