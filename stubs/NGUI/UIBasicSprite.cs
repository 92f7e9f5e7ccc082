// Stand-in for NGUI's UIBasicSprite: the base of sprite widgets, with the way the sprite is flipped (kept, not drawn).
public class UIBasicSprite : UIWidget
{
    public enum Flip { Nothing, Horizontally, Vertically, Both }

    public Flip flip = Flip.Nothing;
}
