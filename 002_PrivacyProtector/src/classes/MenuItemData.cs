/*
 * Creates one change-notifying IsEnabled item for each MainCommands value and hands out WPF
 * bindings to it. Init must run first: it builds the items and then sets them through
 * UpdateEnable. Until then getBindingFromCommand returns null. UpdateEnable can be called again
 * later to re-read PPApp's feature flags, and buttons already bound follow the new values through
 * the items' change notifications.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using PrivacyProtector.Interop.classes;

namespace PrivacyProtector.classes
{
    /// <summary>
    /// Whether each main command is available in this edition. The menu buttons bind their
    /// IsEnabled to it through getBindingFromCommand.
    /// </summary>
    public class MenuItemData
    {
        private class CommandItem : Peru.BaseBindingItem
        {
            private bool m_bIsEnabled = true;

            public bool IsEnabled
            {
                get { return m_bIsEnabled; }
                set
                {
                    // Setting the same value raises no notification, so a repeated UpdateEnable
                    // only touches buttons whose state really changed.
                    if (m_bIsEnabled == value)
                        return;
                    m_bIsEnabled = value;
                    notifyPropertyChanged("IsEnabled");
                }
            }
        }

        private Dictionary<MainCommands, CommandItem> m_aItems = new Dictionary<MainCommands, CommandItem>();

        public void Init()
        {
            foreach (MainCommands command in Enum.GetValues(typeof(MainCommands)))
            {
                // The indexer replaces items, so a second Init leaves bindings handed out earlier
                // attached to old items that no longer change.
                m_aItems[command] = new CommandItem();
            }
            UpdateEnable();
        }

        public Binding getBindingFromCommand(MainCommands command)
        {
            CommandItem item;
            // Enum.GetValues covers every defined command, so after Init this misses only for a
            // value outside the enum.
            if (!m_aItems.TryGetValue(command, out item))
                return null;
            // The binding's source is the item object itself, so a later IsEnabled change on it
            // reaches the bound button.
            return new Binding("IsEnabled") { Source = item };
        }

        /// <summary>
        /// A command with a feature flag follows it; the others are always available.
        /// </summary>
        public void UpdateEnable()
        {
            PPApp.FeaturesStruct features = PPApp.Instance.Features;
            foreach (KeyValuePair<MainCommands, CommandItem> entry in m_aItems)
            {
                switch (entry.Key)
                {
                    case MainCommands.menu_encrypttodisc:
                        // The flags are numeric: any non-zero value enables the command, e.g. 1 or
                        // 2 both give true.
                        entry.Value.IsEnabled = features.bEnableEncryptAndBurn != 0;
                        break;
                    case MainCommands.menu_encryptmail:
                        entry.Value.IsEnabled = features.bEnableEncryptAndMail != 0;
                        break;
                    case MainCommands.menu_decrypt:
                        entry.Value.IsEnabled = features.bEnableDecrpt != 0;
                        break;
                    case MainCommands.menu_deletefile:
                        entry.Value.IsEnabled = features.bEnableSecureDelete != 0;
                        break;
                    case MainCommands.menu_createpwdisc:
                        entry.Value.IsEnabled = features.bEnableSecurityKey != 0;
                        break;
                    case MainCommands.menu_cleansystem:
                        entry.Value.IsEnabled = features.bEnableCleanSystem != 0;
                        break;
                    default:
                        entry.Value.IsEnabled = true;
                        break;
                }
            }
        }
    }
}
