namespace SmartApp.Views.Controls
{
    public partial class VolumeControl
    {
        /// <summary>
        /// The control makes itself its binding context once its model exists: from then on the model raises its
        /// events with this control as sender.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (Model != null)
            {
                Model.Control = this;
            }
        }
    }
}
