/*
 * These tests check that each ReadoutProcessor reader throws a plain Exception with a German
 * message when Hierarchie.hif is malformed. Fails writes the given text to Root, replacing any
 * earlier file, and then runs the reader on Root.
 */
using System;
using System.IO;
using Xunit;

namespace CostCenterReadout.Tests
{
    public class HierarchyTests : TempFolderTest
    {
        private Exception Fails(string hif, Action<string> read)
        {
            WriteFile(Root, "Hierarchie.hif", hif);
            return Assert.Throws<Exception>(() => read(Root));
        }

        [Fact]
        public void FaultyHierarchyFilesAreReported()
        {
            // Hif("") holds only the cost center and has no MaxKontonummerstellen node.
            Assert.Equal(".hif-Datei muss eindeutigen Knoten 'MaxKontonummerstellen' enthalten!",
                Fails(Hif(""), folder => ReadoutProcessor.ReadCompanySettings(folder)).Message);
            // A fiscal year that begins in month 13 is rejected.
            Assert.Equal(".hif-Datei enthält einen ungültigen Wert für das Nummernformat des Kontos!",
                Fails(Hif("<MaxKontonummerstellen>4</MaxKontonummerstellen><BeginnGeschaeftsjahr>13</BeginnGeschaeftsjahr>"), folder => ReadoutProcessor.ReadCompanySettings(folder)).Message);
            // ReadReportMode needs a SumInDebitCreditInput node, and Hif("") has none.
            Assert.Equal(".hif-Datei 'SumInDebitCreditInput' hier erhalten bleiben!",
                Fails(Hif(""), folder => ReadoutProcessor.ReadReportMode(folder)).Message);
            // A group with a cost element is not the hier_node/key_cost structure that Hif builds.
            Assert.Equal("Hierarchiedatei muss die Struktur der E3-Hierarchiedateien applizieren!",
                Fails("<hierarchie><group><cost>100</cost></group></hierarchie>", folder => ReadoutProcessor.ReadCostCenters(folder)).Message);
            Assert.Equal("Datensätze in Hierarchie nicht korrekt. kosten ist nicht korrekt",
                Fails("<hierarchie><group><descript>Nord</descript><kosten>100</kosten></group></hierarchie>", folder => ReadoutProcessor.ReadBranches(folder)).Message);
        }
    }
}
