// Stand-in for the Unity player: builds the scene's root object GAME (REFERENCES_Control with its references
// as blank placeholders, as the scene file would fill them, then GAME_Control), hands the command line through
// (the game reads it with Environment.GetCommandLineArgs) and runs the engine loop paced to real time until
// Application.Quit().
using UnityEngine;

public static class UnityPlayer
{
    // the scene: one root object holding the game's two scene components; they wake in this order
    public static GameObject BuildScene()
    {
        GameObject game = new GameObject("GAME");
        game.SetActive(false);
        REFERENCES_Control refs = game.AddComponent<REFERENCES_Control>();
        Engine.FillReferences(refs);
        game.AddComponent<GAME_Control>();
        game.SetActive(true);
        return game;
    }

    public static int Main(string[] args)
    {
        BuildScene();
        Engine.Run();
        return 0;
    }
}
