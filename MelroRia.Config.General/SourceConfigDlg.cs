/*
 * Shows a source's configuration object in a property grid with a registration panel below it,
 * working only through MethodInfo handles supplied by the caller. The constructor loads settings
 * into the object before the grid binds to it. OK invokes the save method and closes, while Cancel
 * closes without saving, so grid edits remain only in the object. The registration panel is
 * rebuilt at start and after each registration attempt.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Reflection;



namespace MelroRia.Config
{
    public partial class SourceConfigDlg : System.Windows.Forms.Form
    {
        // Methods from the dll
        private System.Reflection.MethodInfo m_SaveConfigMethod;
        /// <summary>
        /// May be null; FillSourceRegistrationInfo then shows the development text and hides the
        /// Register button.
        /// </summary>
        private System.Reflection.MethodInfo m_IsTrialMethod;
        private System.Reflection.MethodInfo m_GetRegInfoMethod;
        private System.Reflection.MethodInfo m_RegisterMethod;

        private System.Object m_SourceObject;

        public SourceConfigDlg(string source_name, System.Object source_object,
            System.Reflection.MethodInfo save_config,
            System.Reflection.MethodInfo load_config,
            System.Reflection.MethodInfo is_trial,
            System.Reflection.MethodInfo get_reginfo,
            System.Reflection.MethodInfo register_method)
        {
            m_SourceObject = source_object;
            m_SaveConfigMethod = save_config;

            m_IsTrialMethod = is_trial;
            m_GetRegInfoMethod = get_reginfo;
            m_RegisterMethod = register_method;
            
            InitializeComponent();

            this.Text = this.Text + " - " + source_name;

            // Loading before setting SelectedObject makes the grid show the stored values rather
            // than the object's defaults.
            load_config.Invoke(source_object, null);
            SourceConfigGrid.SelectedObject = source_object;

            FillSourceRegistrationInfo();
        }

        private void OK_Click(object sender, EventArgs e)
        {
            m_SaveConfigMethod.Invoke(m_SourceObject, null);
            this.Close();
        }
        private void FillSourceRegistrationInfo()
        {

            if (m_IsTrialMethod != null)
            {
                UInt32 trial_days = 0;
                // The day count goes in an argument array because Invoke writes by-reference
                // parameters back into that array; pram[0] is read after the call, and the
                // unboxing cast needs that value to be a UInt32.
                Object[] pram = new Object[1] { trial_days };

                bool bRetVal = (bool)(m_IsTrialMethod.Invoke(m_SourceObject, pram));

                if (bRetVal == true)
                {
                    trial_days = (UInt32)pram[0];
                    RegisterButton.Enabled = true;
                    RegInfoText.Text = "\nThis trial version will expire after " + trial_days + " day(s).";
                }
                else
                {
                    StringBuilder sbName = new StringBuilder(255);
                    StringBuilder sbKey = new StringBuilder(255);
                    RegisterButton.Enabled = false;
                    // The method receives two StringBuilders of capacity 255 plus their sizes and
                    // fills them; a return of 1 means registered, anything else falls back to the
                    // development text.
                    int retVal = (int)(m_GetRegInfoMethod.Invoke(m_SourceObject, new Object[] { sbName, 255, sbKey, 255 }));
                    if (retVal == 1)
                    {
                        RegInfoText.Text = "Registered to: " + sbName +
                                                  "\nKey: " + sbKey;
                    }
                    else
                    {
                        RegInfoText.Text = "\nDevelopment version !!!";
                    }
                }
            }
            else
            {
                RegisterButton.Visible = false;
                RegInfoText.Text = "\nDevelopment version !!!";
            }

        }


        private void RegisterButton_Click(object sender, EventArgs e)
        {
            // Passes this dialog's window handle to the registration method, then rebuilds the
            // panel so a completed registration shows at once.
            m_RegisterMethod.Invoke(m_SourceObject, new object[1] { this.Handle } );
            FillSourceRegistrationInfo();
        }
    }
}
