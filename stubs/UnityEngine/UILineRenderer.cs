// Stand-in for UnityEngine.UI.Extensions.UILineRenderer (Unity UI Extensions): a Graphic holding its points.
namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : Graphic
    {
        public Vector2[] Points = new Vector2[0];
    }
}
