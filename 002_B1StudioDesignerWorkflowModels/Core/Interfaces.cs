using System.Drawing;
using B1Studio.Designer.Core.Model;

namespace B1Studio.Designer.Core.Interface
{
    /// <summary>
    /// A model of the designer, kept by its ID in the container that holds it.
    /// </summary>
    public interface IBaseModel
    {
        string ID { get; }
        ICompositeModel Container { get; set; }
        void NotifyStatusChanged(string propertyName, object oldValue, object newValue);
    }

    /// <summary>
    /// A model that holds other models.
    /// </summary>
    public interface ICompositeModel
    {
        void AddChild(IBaseModel model);
        void RemoveChild(string modelID);
        IBaseModel FindElement(string ID);
    }

    /// <summary>
    /// A model that is drawn in a view.
    /// </summary>
    public interface IVisualModel
    {
        Rectangle Bounds { get; set; }
        Point Location { get; set; }
        Size Size { get; set; }
        Size DefaultSize { get; set; }
        Size MinSize { get; set; }
        void AddToViewModel(BaseViewModel viewModel);
        void RemoveFromViewModel(BaseViewModel viewModel);
        IVisualModel CopyToViewModel(BaseViewModel viewModel);
    }
}

namespace B1Studio.Designer.Framework.Interface
{
    /// <summary>
    /// One rule that a model must pass before it is saved or deployed.
    /// </summary>
    public interface IValidationRule
    {
        bool Check();
    }
}
