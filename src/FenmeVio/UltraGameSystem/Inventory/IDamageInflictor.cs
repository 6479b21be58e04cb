namespace FenmeVio.UltraGameSystem.Inventory
{
    /// <summary>
    /// Something that inflicts damage; a hit's DamageInfo names it as the source.
    /// </summary>
    public interface IDamageInflictor
    {
    }
}
