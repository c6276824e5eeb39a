/*
 * Builds the passport's FILES list from the record's attached files, writing each file's contents
 * into the record's folder. A file is logged and skipped if its contents are DBNull, if Prepare
 * throws, or if it is still not prepared afterwards. Each file that is kept gets the next ORDERNUM
 * and a security level. When the file's own security ISN resolves to 0, the passport's level is
 * used instead. ExportEDS runs for each kept file before the file is added to the list.
 */
using System;
using System.IO;
using Microsoft.Office.Interop.Word;
using System.Collections.Generic;
using ARM;

namespace ExportListRc
{
    partial class ExportRc
    {
        /// <summary>
        /// Экспорт файлов дел-приложений
        /// </summary>
        public void ExportFiles()
        {
            // Replaces any earlier list, so each call rebuilds FILES from scratch.
            passport.FILES = new List<FileInfo>();
            // Counts only exported files, so skipped files leave no gap: if the second of three
            // files fails, the other two get 1 and 2.
            int ordernum = 0;
            #region FILE
            foreach (var file in rc.Files)
            {
                #region Выход из экспорта если файл недоступен            
                if (DBNull.Value.Equals(file.Contents))
                {
                    Main.LOG.Write("{0}. Файл '{1}' (ISN = {2}) не доступен пользователю",
                                     RcNumDate,  file.Descript, file.Isn);
                    continue;
                }
                #endregion
                #region Попытка выгрузки файла
                // Any exception is logged and swallowed, so one failing file does not stop the
                // rest.
                try
                {
                    file.Contents.Prepare(PathRcFull);
                }
                catch
                {
                    Main.LOG.Write("{0}. Ошибка выгрузки файла '{1}' (ISN = {2})",
                                   RcNumDate, file.Descript, file.Isn);
                    continue;
                }
                #endregion
                #region Файл недоступен или не создан
                // Prepare can return without an exception and still leave the file unwritten.
                if (!file.Contents.Prepared)
                {
                    Main.LOG.Write("{0}. Файл '{1}' (ISN = {2}) не был выгружен",
                                   RcNumDate, file.Descript, file.Isn);
                    continue;
                }
                #endregion
                FileInfo fileInfo = new FileInfo();
                #region File Fields
                fileInfo.ISN = file.Isn;

                fileInfo.FILE_NAME = Main.nvl(file.Contents.Name);
                fileInfo.DESCRIPTION = Main.nvl(file.Descript);
                fileInfo.LOCK_FLAG = Main.nvl(file.Lock_Flag);
                fileInfo.DONTDEL_FLAG = true;
                fileInfo.ORDERNUM = ++ordernum;
                #endregion
                #region SecurLevel Fields
                fileInfo.SECURLEVEL = new SecurLevelInfo();
                fileInfo.SECURLEVEL.ISN = Main.nvl(file.Security.Isn, 0);
                fileInfo.SECURLEVEL.NAME = Main.nvl(file.Security.Name);
                #endregion
                #region Уточнение грифа
                // A level of 0 is replaced by the passport's level, so passport.SECURLEVEL must be
                // set before this runs.
                if (fileInfo.SECURLEVEL.ISN == 0)
                {
                    fileInfo.SECURLEVEL.ISN = passport.SECURLEVEL.ISN;
                    fileInfo.SECURLEVEL.NAME = passport.SECURLEVEL.NAME;

                    Main.LOG.Write("{0}. У файла {1} изменен гриф на {2}",
                                  RcNumDate, fileInfo.DESCRIPTION, passport.SECURLEVEL.NAME);
                }
                #endregion
                ExportEDS(file, fileInfo.FILE_NAME);
                passport.FILES.Add(fileInfo);
            }
            #endregion
        }
    }
}
