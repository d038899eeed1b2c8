/*
 * Stand-in for UnityEngine.UI (uGUI): Graphic, Image and Outline. Nothing renders them; they keep
 * the values the add-on and the game write (sprite, colour, fill, outline) so the HUD stand-in
 * can print them.
 */
namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }

        /// <summary>0..1, how much of a filled image shows.</summary>
        public float fillAmount { get; set; } = 1f;
    }

    public class Outline : Behaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }
}
