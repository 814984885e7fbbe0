public interface IGridElement
{
	float GetZPosition();

	float GetSize();
}
