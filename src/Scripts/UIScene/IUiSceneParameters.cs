public interface IUiSceneParameters
{
	string NextUiScene { get; set; }
}
