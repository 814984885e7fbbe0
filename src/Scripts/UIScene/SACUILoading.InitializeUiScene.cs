using Chimera.UI;

public partial class SACUILoading
{
	private void InitializeUiScene<TSceneType>(IUiSceneParameters parameters, bool addToUiStack = false)
		where TSceneType : BaseUIScene
	{
		TSceneType uiScene = m_root.Registry.GetMonoBehaviour<TSceneType>();
		if (uiScene == null)
		{
			DebugLog.Error(GetType(), "Ui scene is not loaded: " + typeof(TSceneType).Name);
			return;
		}

		uiScene.Init(parameters);
		if (addToUiStack)
		{
			ControllerContainer.UiStack.AddUiStateToStack(parameters.NextUiScene, uiScene.CloseUi);
		}
	}
}
