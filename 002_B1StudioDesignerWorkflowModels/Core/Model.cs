using System;
using System.Collections.Generic;
using System.Drawing;
using B1Studio.Designer.Core.Interface;
using B1Studio.Designer.Core.Service;

namespace B1Studio.Designer.Core.Model
{
    /// <summary>
    /// Base of the designer's models: a unique ID, the container that holds the model and the
    /// status-change notification.
    /// </summary>
    public abstract class BaseModel : IBaseModel
    {
        private string m_ID = Guid.NewGuid().ToString();

        public string ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }

        public ICompositeModel Container { get; set; }

        public virtual void NotifyStatusChanged(string propertyName, object oldValue, object newValue)
        {
            NotifyStatusChangedService.NotifyStatusChanged(propertyName, oldValue, newValue);
        }
    }

    /// <summary>
    /// The shown models of one view (a diagram).
    /// </summary>
    public class BaseViewModel
    {
        private readonly List<IVisualModel> m_models = new List<IVisualModel>();

        public IList<IVisualModel> Models
        {
            get { return m_models; }
        }
    }

    /// <summary>
    /// The visual part that a model delegates to: its place and size and the views it is shown in.
    /// </summary>
    public class BaseVisualModelImp
    {
        private readonly IVisualModel m_owner;
        private Point m_location;
        private Size m_size;
        private Size m_defaultSize;

        public BaseVisualModelImp(IVisualModel owner)
        {
            m_owner = owner;
        }

        public Rectangle Bounds
        {
            get { return new Rectangle(Location, Size); }
            set
            {
                Location = value.Location;
                Size = value.Size;
            }
        }

        public Point Location
        {
            get { return m_location; }
            set
            {
                Point old = m_location;
                m_location = value;
                NotifyStatusChanged("Location", old, value);
            }
        }

        /// <summary>
        /// An unset size is the default size; a size is never smaller than the minimum size.
        /// </summary>
        public Size Size
        {
            get { return m_size.IsEmpty ? DefaultSize : m_size; }
            set
            {
                Size old = Size;
                m_size = new Size(Math.Max(value.Width, MinSize.Width), Math.Max(value.Height, MinSize.Height));
                NotifyStatusChanged("Size", old, m_size);
            }
        }

        public Size DefaultSize
        {
            get { return m_defaultSize; }
            set { m_defaultSize = value; }
        }

        public Size MinSize { get; set; }

        public void NotifyStatusChanged(string propertyName, object oldValue, object newValue)
        {
            NotifyStatusChangedService.NotifyStatusChanged(propertyName, oldValue, newValue);
        }

        public void AddToViewModel(BaseViewModel viewModel)
        {
            if (!viewModel.Models.Contains(m_owner))
            {
                viewModel.Models.Add(m_owner);
            }
        }

        public void RemoveFromViewModel(BaseViewModel viewModel)
        {
            viewModel.Models.Remove(m_owner);
        }

        public IVisualModel CopyToViewModel(BaseViewModel viewModel)
        {
            AddToViewModel(viewModel);
            return m_owner;
        }
    }
}

namespace B1Studio.Designer.Framework.Model
{
    /// <summary>
    /// A view of a diagram; RootID is the ID of the model the diagram shows.
    /// </summary>
    public class ViewModel : B1Studio.Designer.Core.Model.BaseViewModel
    {
        public string RootID { get; set; }
    }
}

namespace B1Studio.Designer.Core.Service
{
    public delegate void StatusChangedHandler(string propertyName, object oldValue, object newValue);

    /// <summary>
    /// Tells the designer (property grid, views) that a property of a model changed.
    /// </summary>
    public static class NotifyStatusChangedService
    {
        public static event StatusChangedHandler StatusChanged;

        public static void NotifyStatusChanged(string propertyName, object oldValue, object newValue)
        {
            StatusChanged?.Invoke(propertyName, oldValue, newValue);
        }
    }
}
