/*
 * Demonstrates KSMessageBox. It first asks a Yes/No/Cancel question, then shows an exception
 * dialog whose text includes the earlier answer.
 */
using System;
using System.Windows.Forms;
using Allabex.MsgBox;

namespace Allabex.Examples.MsgBox
{
    /// <summary>
    /// Пример: вопрос с кнопками, затем окно исключения со ссылкой для письма.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Windows Forms dialogs require a single-threaded apartment thread.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // The address is assigned before any Show call.
            KSMessageBox.EmailAdress = "support@allabex.example";
            DialogResult answer = KSMessageBox.Show("Сохранить изменения в документе?", "Документ", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            try
            {
                // Throwing and catching gives ex a stack trace instead of an exception that was
                // never thrown.
                throw new InvalidOperationException("Документ заблокирован другим пользователем.");
            }
            catch (Exception ex)
            {
                // answer becomes its enum name through string concatenation, for example Yes, No
                // or Cancel.
                KSMessageBox.Show("Ответ: " + answer + ". Не удалось сохранить документ.", ex, null);
            }
        }
    }
}
