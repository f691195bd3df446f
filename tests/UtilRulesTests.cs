/*
 * Pins the behaviour of the string, parsing, date and message helpers through example values.
 */
using System;
using Melrovio.DallaTra.Util;
using Melrovio.DallaTra.Util.Extensions;
using Xunit;

namespace MelrovioDallaTra.Tests
{
    public class UtilRulesTests
    {
        [Fact]
        public void Coalesce_TreatsBlankAndNoDataAsMissing()
        {
            Assert.Equal("x", ((string)null).Coalesce("x"));
            Assert.Equal("x", "  ".Coalesce("x"));
            Assert.Equal("x", "No Data".Coalesce("x"));
            // Only the exact text No Data counts as missing; other casing is kept.
            Assert.Equal("no data", "no data".Coalesce("x"));
        }

        [Fact]
        public void EqualsIgnore_TrimsIgnoresCaseAndRejectsNull()
        {
            Assert.True(" abc ".EqualsIgnore("ABC"));
            // Two nulls do not count as equal.
            Assert.False(((string)null).EqualsIgnore(null));
            Assert.True("Linha 1".ContainsIgnore("LINHA"));
            Assert.False("Linha".ContainsIgnore(null));
        }

        [Fact]
        public void Parsers_GiveDefaultOnBadInput()
        {
            Assert.Equal(Guid.Empty, "not a guid".ParseGuid());
            Assert.Equal(0, "x".ParseInt());
            Assert.Equal(12, "12".ParseInt());
            // The value exceeds long.MaxValue, so the overflow yields the default 0 instead of an
            // exception.
            Assert.Equal(0L, "99999999999999999999".ParseLong());
            Assert.Equal(0d, ((string)null).ParseDouble());
        }

        [Fact]
        public void DayBoundaries_AndValidity()
        {
            var d = new DateTime(2023, 4, 2, 15, 30, 10, 500);
            Assert.Equal(new DateTime(2023, 4, 2), d.SetDateStart());
            // The day end has zero milliseconds, so the input's 500 ms are dropped along with its
            // time.
            Assert.Equal(new DateTime(2023, 4, 2, 23, 59, 59), d.SetDateEnd());
            // Values at or near either end of the DateTime range count as invalid.
            Assert.False(DateTime.MinValue.AddHours(5).IsValid());
            Assert.False(DateTime.MaxValue.IsValid());
            Assert.True(d.IsValid());
        }

        [Fact]
        public void WeekNumber_FirstOfJanuaryIsWeekOne()
        {
            // The test year opens on a Sunday, so its second day, a Monday, already starts week
            // two.
            Assert.Equal(1, new DateTime(2023, 1, 1).GetWeekNumber());
            Assert.Equal(2, new DateTime(2023, 1, 2).GetWeekNumber());
        }

        [Fact]
        public void NotFound_BuildsChildAndFatherText()
        {
            Assert.Equal("42 não encontrado.", MessageException.NotFound(42));
            // The child label is capitalized, the father label is kept as given, and the father's
            // value is appended.
            Assert.Equal("Equipamento 7 não foi encontrado no linha L1.", MessageException.NotFound(7, "equipamento", "linha", "L1"));
        }

        [Fact]
        public void ExistsBuilders_RejectEmptyLabel()
        {
            Assert.Equal("Já existe um(a) área com este nome \"A1\"!", MessageException.ExistingEntityByName("A1", "área"));
            // Empty or whitespace labels, and a null first argument, raise ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => MessageException.ExistingEntityByName("A1", ""));
            Assert.Throws<ArgumentNullException>(() => MessageException.ExistingEntityByNameAndTypeEquip("A1", " "));
            Assert.Throws<ArgumentNullException>(() => MessageException.ItemNotSamePlantForPortal(null, "P"));
        }
    }
}
