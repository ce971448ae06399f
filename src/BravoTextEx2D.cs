// The text drawn with the ex2D sprite font; it sets and localizes its text as BravoText does.
public class BravoTextEx2D : BravoText
{
}
