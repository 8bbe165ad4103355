/*
 * Declares the callback signatures for translation item changes, data reloads, data unloads and
 * base language changes, plus the Add, Update and Remove kinds passed with an item change.
 */
namespace BELLERIA.Data.Translation.Data
{
    public delegate void TranslationItemChangedEvent(object p_controller, enumChangeType p_changeType, TranslationItem p_item);
    public delegate void TranslationDataReloadEvent(object p_controller);
    public delegate void TranslationDataUnloadEvent(object p_controller);

    public delegate bool BaseLanguageChangedEvent(object p_item);
    public delegate bool Item_BaseLanguageChangedEvent(object p_item);

    public enum enumChangeType
    {
        Add,
        Update,
        Remove
    }

}
