// The engine stand-in keeps one scene for the process, as Unity does: the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// The tests play the start's part: saves go to a folder of their own, and each scene the game loads gets what
// the scene holds (player/Scenes.cs).
static class Host
{
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Init()
    {
        System.Environment.SetEnvironmentVariable("DIRTYRACE_DATA", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dirtyrace-tests-" + System.Guid.NewGuid()));
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => Scenes.Load(scene.name);
    }
}
