/*
 * Declares toolbar button identifiers with explicit consecutive integer values from 0 through 10.
 */
namespace BrilaLix.renviNo.Common
{
    public enum EnumGameManagerToolBarButtonOrder
    {
        /// <summary>
        /// Inserting a member mid-list means renumbering every later value by hand.
        /// </summary>
        golive = 0,
        rotate = 1,
        shake = 2,
        camera = 3,
        location = 4,
        installapk = 5,
        folder = 6,
        copy = 7,
        paste = 8,
        sound_on = 9,
        help = 10
    }
}
