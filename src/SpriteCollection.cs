/*
 * Asset grouping a base sprite with angry and nirik variants.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Sprite Collection", menuName = "poni/Sprite Collection", order = 9)]
public class SpriteCollection : ScriptableObject
{
    public Sprite baseSprite;
    public Sprite angry;
    public Sprite nirik;
}
