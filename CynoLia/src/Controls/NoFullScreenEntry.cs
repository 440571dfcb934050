/*
 * An Entry that chains to a chosen Next view when its own Completed event fires. An enabled Button
 * has its Command executed, and any other view, including a disabled button, is focused instead.
 * The new Completed event hides the base one, so this chain runs only when InvokeCompleted is
 * called.
 */
using Xamarin.Forms;

namespace CynoLia.Controls {
    /// <summary>
    /// Avoid full screen OSK input for next/done/search type keyboard
    /// </summary>
    public class NoFullScreenEntry : Entry {
        public NoFullScreenEntry()
        {
            Completed += Goto;
        }

        /// <summary>
        /// Backing store for ReturnType, defaulting to Done; global:: names the top-level enum so
        /// it is not confused with the property of the same name.
        /// </summary>
        public static readonly BindableProperty ReturnTypeProperty = BindableProperty.Create<NoFullScreenEntry, ReturnType>(s => s.ReturnType, global::ReturnType.Done);

        public View Next { get; set; }

        public ReturnType ReturnType
        {
            get { return (ReturnType) GetValue(ReturnTypeProperty); }
            set { SetValue (ReturnTypeProperty, value); }
        }

        public new event System.EventHandler Completed;

        public void InvokeCompleted()
        {
            Completed?.Invoke (this, null);
        }

        void Goto (object sender, System.EventArgs e)
        {
            // The sender is this entry, because the event can only be raised from InvokeCompleted.
            var next = (NoFullScreenEntry)sender;
            if (next?.Next != null)
            {
                var button = next.Next as Button;
                if (button != null && button.IsEnabled)
                {
                    // An enabled button with no Command does nothing, and it is not focused
                    // either.
                    if (button.Command != null)
                        button.Command.Execute(this);
                }
                else
                    next.Next.Focus();
            }
        }
    }
}
