namespace FenmeVio.UltraGameSystem.Inventory
{
    /// <summary>
    /// An item that is wielded as a weapon.
    /// </summary>
    public interface IWeaponItem
    {
    }
}
