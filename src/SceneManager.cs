using System.Collections.Generic;
public sealed class SceneManager
{
	private Stack<string> sceneStack = new Stack<string>();
	private static SceneManager instance = new SceneManager();
	private SceneManager() {}

	public static SceneManager GetSceneManager() {
        return instance;
    }

	public void PushScene(string sceneName) {
		// Duplicate consecutive pushes are ignored.
		if(sceneStack.Count == 0 || sceneStack.Peek() != sceneName)
			sceneStack.Push(sceneName);
	}

	public string PopScene(string sceneName) {
		// An empty name pops whatever is on top. The last entry stays: with nothing to go back to,
		// "" is returned.
		if(sceneStack.Count < 2 || sceneName != "" && sceneStack.Peek() != sceneName)
			return "";

		sceneStack.Pop();
		return sceneStack.Peek();
	}
}
