/*
 * The scenes and prefabs that the game loads by name, registered with the player that stands in
 * for Unity's build (scene list and Resources folder).
 */
using UnityEngine.Headless;

public static class Views
{
    public static void RegisterAll()
    {
        Engine.RegisterScene(Director.kSceneNameLoading, LoadingScene.Build);
        AlertViews.Register();
        LobbyScene.Register();
        BattleScene.Register();
        BattleExtrasViews.Register();
        ShopScene.Register();
        LevelEditorScene.Register();
        DemoScenes.Register();
    }
}
