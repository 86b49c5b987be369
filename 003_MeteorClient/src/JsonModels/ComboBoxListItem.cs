/*
 * Base class that gives combo-box entries a flag marking them as unselectable.
 */
namespace MeteorClient.JsonModels
{
    public class ComboBoxListItem
    {
        public bool IsNotSelectable { get; set; }
    }
}
