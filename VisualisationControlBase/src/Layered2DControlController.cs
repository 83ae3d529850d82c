/*
 * Provides a base controller for a layered 2D view. It builds its view model in the constructor.
 * Initialize then builds the layers, hands each one the shared view model and has the derived
 * class set up renderers. Assigning a view descriptor passes it to every layer, sizes its bitmap
 * to the current control size and refreshes it. Size changes arrive as event args or as a plain
 * size. They update ControlSize, resize the descriptor's bitmap if one is set and raise
 * ControlChangedSize. Initialize must run before a descriptor is assigned, because assignment
 * walks the layer list.
 */
using System;
using System.Collections.Generic;
using DataViewControlLayering;
using System.Windows;
using System.Windows.Input;
using CommandHandler=System.Action;
using WPFShared;

namespace VisualisationControlBase
{
    public abstract class Layered2DControlController : IDisposable
    {
        private List< ViewControlLayer > _Layers;
        protected VisualisationControlBaseVM _ControlViewModel;
        public string ControllerName { get; set; } = "";

        public Layered2DControlController()
        {
            SizeChangedCommand = new RelayCommand< SizeChangedEventArgs >( SizeChangedCommandHandler );
            SetSizeOnLoadedCommand = new RelayCommand< Size >( SizeChangedCommandHandler );
            _ControlViewModel = InitViewModel( );
        }

        public virtual void Initialize( )
        {
            // Order matters: the layers must exist before they get the view model, and renderers
            // are set up last using ControllerName, so set the name before calling this.
            _Layers = InitLayers( );
            InitLayersViewModels( );
            InitializeRenderers( ControllerName );
        }

        protected abstract void InitializeRenderers( string controllerName = "" );

        protected abstract List< ViewControlLayer > InitLayers( );

        protected abstract VisualisationControlBaseVM InitViewModel( );


        private void InitLayersViewModels( )
        {
            foreach( ViewControlLayer layer in _Layers )
            {
                layer.InitViewModel( _ControlViewModel );
            }
        }


        public ViewModelBase ViewModel => _ControlViewModel;

        protected IViewDescriptorMainControl _ViewDescriptor;

        public virtual IViewDescriptorMainControl ViewDescriptor
        {
            get
            {
                return _ViewDescriptor;
            }
            set
            {
                // The value must be non-null, because Refresh is called on it after the layers
                // receive it.
                _ViewDescriptor = value;
                UpdateViewDescriptorBitmapSize( );
                AssignLayers( );

                _ViewDescriptor.Refresh( );
            }
        }

        protected void AssignLayers( )
        {
            foreach( ViewControlLayer layer in _Layers )
            {
                layer.ViewDescriptor = _ViewDescriptor;
            }
        }


        protected ICommand SizeChangedCommand { get; set; }
        protected ICommand SetSizeOnLoadedCommand { get; set; }

        public Size ControlSize { get; protected set; }

        public event Action< Size > ControlChangedSize;

        protected void SizeChangedCommandHandler( SizeChangedEventArgs args )
        {
            SizeChangedCommandHandler( args.NewSize );
        }

        protected void SizeChangedCommandHandler( Size size )
        {
            ControlSize = size;
            UpdateViewDescriptorBitmapSize( );

            // Listeners get the stored size, and the event is raised even when no descriptor is
            // set yet.
            ControlChangedSize?.Invoke( ControlSize );
        }

        protected virtual void UpdateViewDescriptorBitmapSize( )
        {
            if( _ViewDescriptor != null )
            {
                _ViewDescriptor.UpdateBitmapSize( ControlSize );
            }
        }

        public virtual void Dispose( )
        {
        }

        public string Name { get; set; }
    }
}
