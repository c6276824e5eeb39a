/*
 * Builds an XML passport for one registration card: CreatePassort copies values from rc into the
 * shared passport object, and SaveXml serializes that object to the file at PathXml. CreatePassort
 * must run before SaveXml, because SaveXml writes whatever passport currently holds. Both methods
 * rely on fields declared in other parts of the partial class.
 */
namespace ExportListRc
{
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Xml.Serialization;

    partial class ExportRc
    {
        //Формирование данных для пакета РК
        public void CreatePassort()
        {
            // Any exception, such as reading a property of a null nested object like rc.DocGroup,
            // is caught and logged. Fields assigned before the failure stay set, so the passport
            // can be left partly filled.
            try
            {
                passport.KIND_DOC = _kind;
                passport.DOC_GROUP = new DocGroupInfo();
                passport.DOC_GROUP.DUE = Main.nvl(rc.DocGroup.DCode);
                passport.DOC_GROUP.NAME = Main.nvl(rc.DocGroup.Name);
                passport.DOC_DATE = Main.nvl(rc.DocDate);
                passport.DOC_YEAR = Main.nvl(rc.DocYear);
                passport.ORDER_NUM = Main.nvl(rc.OrderNum);
                passport.FREE_NUM = Main.nvl(rc.RegNum);
                passport.ANNOTAT = Main.nvl(rc.Contents);
                passport.CONSISTS = Main.nvl(rc.Consist);
                passport.SPECIMEN = Main.nvl(rc.Specimen);
                passport.SECURLEVEL = new SecurLevelInfo();
                passport.SECURLEVEL.ISN = Main.nvl(rc.Security.Isn);
                passport.SECURLEVEL.NAME = Main.nvl(rc.Security.Name);
                passport.PLAN_DATE = Main.nvl(rc.PlanDate);
                passport.FACT_DATE = Main.nvl(rc.FactDate);
                passport.NOTE = Main.nvl(rc.Note);
                passport.NOTHARDCOPY = Main.nvl(rc.NotHardCopy);
                passport.CITO = Main.nvl(rc.Cito);
                passport.E_DOCUMENT = Main.nvl(rc.EDocument);
                passport.ACCESS_MODE = Main.nvl(rc.AccessMode);
                // The list is replaced on each call, so calling the method again does not add
                // duplicate signers.
                passport.DOC_SING = new List<DocSignInfo>();
                // Each entry in rc.PersonSigns becomes one DocSignInfo, in the same order.
                foreach (var doc in rc.PersonSigns)
                {
                    var sing = new DocSignInfo();
                    sing.DUE = Main.nvl(doc.Who_Sign.DCode);
                    sing.PERSON = Main.nvl(doc.Who_Sign.Name);
                    sing.ORDERNUM = Main.nvl(doc.OrderNum);
                    passport.DOC_SING.Add(sing);
                }
                passport.DOC_EXE= new List<DocExeInfo>();
                foreach (var doc in rc.Executors)
                {
                    var exe = new DocExeInfo();
                    exe.DUE = Main.nvl(doc.Person.DCode);
                    exe.PERSON = Main.nvl(doc.Person.Name);
                    exe.ORDERNUM = Main.nvl(doc.OrderNum);
                    passport.DOC_EXE.Add(exe);
                }


            }
            catch
            {
                Main.LOG.Write("{0}. Ошибка получения данных РК", RcNumDate);
            }
        }

        //Сохранение паспорта РК
        public void SaveXml()
        {
            // StreamWriter creates or overwrites the file, and the using block closes it even if
            // serialization throws. Errors here are not caught, unlike in CreatePassort.
            using (var writer = new System.IO.StreamWriter(PathXml))
                new XmlSerializer(typeof(RcPassport)).Serialize(writer, passport);
        }
    }
}
