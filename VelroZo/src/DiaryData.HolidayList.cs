/*
 * Builds the program's fixed table of public holidays by storing one RecordHoliday after another
 * into the Holiday collection that DiaryData shares across its partial files. Each record holds a
 * name, a date written as year/month/day text, and a region. SetHoliday keeps a running index that
 * starts at -1 and is raised before every store, so the 629 records land in slots 0 through 628 in
 * the order written. Holiday is never created here, so it must exist and accept those indices
 * before SetHoliday runs. The United Kingdom, Northern Ireland and the Republic of Ireland are
 * covered for 2006 to 2023 and South Africa for 2012 to 2020; earlier records are grouped by
 * holiday and region, later ones by region and year.
 */
namespace VelroZo
{
    public partial class DiaryData
    {

        /// <summary>
        /// Fills Holiday in place and returns nothing. It reads no input, so every call writes the
        /// same 629 records to the same slots 0 through 628, replacing whatever objects were there
        /// with new ones and leaving any slot past 628 untouched. The final index lives only in a
        /// local variable, so this method does not record how many slots it filled; code that walks
        /// Holiday has to know that count some other way. The records are not in date order, so a
        /// reader needing chronology has to sort or scan rather than search by halves.
        /// </summary>
        private void SetHoliday()
        {


            // Starts one below the first slot because every store is preceded by an increment: the
            // first j = j + 1 turns -1 into 0, so the 2006 Battle of the Boyne record goes to
            // Holiday[0]. Starting at 0 instead would leave slot 0 unwritten and push every record
            // up one place, so the last store would aim at slot 629.
            int j = -1;

            // Each pair of lines below is the same step: advance j, then store at j. Dropping the
            // increment from one pair would make that record overwrite the one before it, and
            // adding a pair in the middle moves every later record up one index. These seven
            // Northern Ireland records fill slots 0 to 6, one per year from 2006 to 2012, all with
            // month 7 and day 12.
            j = j + 1;
            Holiday[j] = new RecordHoliday("Battle of the Boyne", "2006/7/12", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Battle of the Boyne", "2007/7/12", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Battle of the Boyne", "2008/7/12", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Battle of the Boyne", "2009/7/12", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Battle of the Boyne", "2010/7/12", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Battle of the Boyne", "2011/7/12", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Battle of the Boyne", "2012/7/12", "Northern Ireland");

            // UK Boxing Day for 2006 to 2012 fills slots 7 to 13. The same name and dates recur in
            // the next block under Northern Ireland, so region is kept as a field of its own in
            // each record. A lookup by date alone on 2006/12/26 matches two records here, plus one
            // more later for the Republic of Ireland under a different name.
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2006/12/26", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2007/12/26", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2008/12/26", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2009/12/26", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2010/12/26", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2011/12/26", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2012/12/26", "United Kingdom");

            // Northern Ireland Boxing Day for the same seven years takes slots 14 to 20. Any
            // filter that compares region as text depends on exact spelling, and every Northern
            // Ireland record in the table uses the same text.
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2006/12/26", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2007/12/26", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2008/12/26", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2009/12/26", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2010/12/26", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2011/12/26", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2012/12/26", "Northern Ireland");

            // UK Christmas Day, slots 21 to 27. In this run each block of seven stands for one
            // holiday in one region across 2006 to 2012, and the offset inside a block is the year
            // minus 2006, so the 2009 record sits at 21 + 3 = 24.
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2006/12/25", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2007/12/25", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2008/12/25", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2009/12/25", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2010/12/25", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2011/12/25", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2012/12/25", "United Kingdom");

            // Northern Ireland Christmas Day, slots 28 to 34. By 2012 the text 2012/12/25 appears
            // four times in the table: here, in the UK block above, and later for South Africa and
            // the Republic of Ireland, each as a separate record.
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2006/12/25", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2007/12/25", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2008/12/25", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2009/12/25", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2010/12/25", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2011/12/25", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2012/12/25", "Northern Ireland");

            // UK Easter Monday, slots 35 to 41. Unlike the fixed-date holidays above, month and
            // day change from year to year, from 3/24 in 2008 to 4/25 in 2011. Nothing in this
            // method computes a moving date, so each one is stored as literal text, and extending
            // the table to a new year means adding literal records.
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2006/4/17", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2007/4/9", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2008/3/24", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2009/4/13", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2010/4/5", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2011/4/25", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2012/4/9", "United Kingdom");

            // Northern Ireland Easter Monday, slots 42 to 48, with the same seven dates as the UK
            // block. The 2012 date, 2012/4/9, is also the date of a South African record named
            // Family Day further down, so a match on date alone can return records with different
            // names for the same day.
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2006/4/17", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2007/4/9", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2008/3/24", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2009/4/13", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2010/4/5", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2011/4/25", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2012/4/9", "Northern Ireland");

            // UK Good Friday, slots 49 to 55, closes the first run of seven-record blocks at 8
            // blocks × 7 = 56 records. Each Good Friday date here is three days before the Easter
            // Monday at the same offset in the block at slots 35 to 41; for example, 2011/4/22
            // pairs with 2011/4/25.
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2006/4/14", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2007/4/6", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2008/3/21", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2009/4/10", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2010/4/2", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2011/4/22", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2012/4/6", "United Kingdom");

            // South Africa starts here and covers 2012 to 2020, so its blocks are longer than
            // seven. New Year's Day has nine yearly records plus two separate Public Holiday
            // records on 2012/1/2 and 2017/1/2, making 11 records in slots 56 to 66. The extra
            // days are entries of their own with their own name, not flags on the New Year record,
            // so counting New Year's Day records still gives one per year.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2012/1/1", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Public Holiday", "2012/1/2", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2013/1/1", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2014/1/1", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2015/1/1", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2016/1/1", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2017/1/1", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Public Holiday", "2017/1/2", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2018/1/1", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2019/1/1", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2020/1/1", "South Africa");

            // South African Good Friday, nine records for 2012 to 2020, in slots 67 to 75. The
            // 2012 date, 2012/4/6, is the same text as the UK and Northern Ireland Good Friday of
            // that year, giving three records on one day that differ only by region.
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2012/4/6", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2013/3/29", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2014/4/18", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2015/4/3", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2016/3/25", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2017/4/14", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2018/3/30", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2019/4/19", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2020/4/10", "South Africa");

            // Human Rights Day, slots 76 to 84, with one record per year on month 3, day 21. This
            // block carries no extra Public Holiday record, which is why it holds exactly nine.
            j = j + 1;
            Holiday[j] = new RecordHoliday("Human Rights Day", "2012/3/21", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Human Rights Day", "2013/3/21", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Human Rights Day", "2014/3/21", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Human Rights Day", "2015/3/21", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Human Rights Day", "2016/3/21", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Human Rights Day", "2017/3/21", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Human Rights Day", "2018/3/21", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Human Rights Day", "2019/3/21", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Human Rights Day", "2020/3/21", "South Africa");

            // Easter Day, slots 85 to 93, a holiday that none of the UK or Irish blocks store.
            // Each date is two days after the South African Good Friday at the same offset in the
            // block above; for example, 2013/3/29 pairs with 2013/3/31.
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Day", "2012/4/8", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Day", "2013/3/31", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Day", "2014/4/20", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Day", "2015/4/5", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Day", "2016/3/27", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Day", "2017/4/16", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Day", "2018/4/1", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Day", "2019/4/21", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Day", "2020/4/12", "South Africa");

            // Family Day, slots 94 to 102, falls each year on the day after the Easter Day record
            // at the same offset, as when 2013/3/31 is followed by 2013/4/1. The 2013 record is
            // written 2013/4/1, while the UK Easter Monday for that same day is written 2013/4/01,
            // so a plain text comparison of the two strings would not match even though both name
            // one day.
            j = j + 1;
            Holiday[j] = new RecordHoliday("Family Day", "2012/4/9", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Family Day", "2013/4/1", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Family Day", "2014/4/21", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Family Day", "2015/4/6", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Family Day", "2016/3/28", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Family Day", "2017/4/17", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Family Day", "2018/4/2", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Family Day", "2019/4/22", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Family Day", "2020/4/13", "South Africa");

            // Freedom Day, slots 103 to 112, has nine yearly records on month 4, day 27, plus a
            // Public Holiday record on 2014/4/28. Each South African extra record sits right after
            // the holiday it follows, so years stay in order inside a block, but past that point a
            // slot no longer equals the block start plus the year offset: 2015 is at 103 + 4 =
            // 107, not 106.
            j = j + 1;
            Holiday[j] = new RecordHoliday("Freedom Day ", "2012/4/27", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Freedom Day ", "2013/4/27", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Freedom Day ", "2014/4/27", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Public Holiday ", "2014/4/28", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Freedom Day ", "2015/4/27", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Freedom Day ", "2016/4/27", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Freedom Day ", "2017/4/27", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Freedom Day ", "2018/4/27", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Freedom Day ", "2019/4/27", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Freedom Day ", "2020/4/27", "South Africa");

            // Workers' Day, slots 113 to 122, on month 5, day 1 each year. The 2016 record sits at
            // 113 + 4 = 117 and its Public Holiday follow-on on 2016/5/2 at 118, so 2017 to 2020
            // occupy 119 to 122.
            j = j + 1;
            Holiday[j] = new RecordHoliday("Workers' Day", "2012/5/1", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Workers' Day", "2013/5/1", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Workers' Day", "2014/5/1", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Workers' Day", "2015/5/1", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Workers' Day", "2016/5/1", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Public holiday", "2016/5/2", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Workers' Day", "2017/5/1", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Workers' Day", "2018/5/1", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Workers' Day", "2019/5/1", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Workers' Day", "2020/5/1", "South Africa");

            // Youth Day, slots 123 to 133, is eleven long because it carries two Public Holiday
            // follow-ons, on 2013/6/17 and 2019/6/17. Tracing the shift: 2012 is at 123, 2013 at
            // 124 with its follow-on at 125, 2014 at 126, and so on to 2019 at 131 with its
            // follow-on at 132, and 2020 at 133.
            j = j + 1;
            Holiday[j] = new RecordHoliday("Youth Day", "2012/6/16", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Youth Day", "2013/6/16", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Public Holiday", "2013/6/17", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Youth Day", "2014/6/16", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Youth Day", "2015/6/16", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Youth Day", "2016/6/16", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Youth Day", "2017/6/16", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Youth Day", "2018/6/16", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Youth Day", "2019/6/16", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Public Holiday", "2019/6/17", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Youth Day", "2020/6/16", "South Africa");

            // National Women's Day, slots 134 to 144, on month 8, day 9, with follow-ons on
            // 2015/8/10 and 2020/8/10. The second is the last record in the block, so this block
            // ends on a Public Holiday record rather than on the named holiday.
            j = j + 1;
            Holiday[j] = new RecordHoliday("National Women's Day", "2012/8/9", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("National Women's Day", "2013/8/9", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("National Women's Day", "2014/8/9", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("National Women's Day", "2015/8/9", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Public Holiday", "2015/8/10", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("National Women's Day", "2016/8/9", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("National Women's Day", "2017/8/9", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("National Women's Day", "2018/8/9", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("National Women's Day", "2019/8/9", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("National Women's Day", "2020/8/9", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Public Holiday", "2020/8/10", "South Africa");


            // Heritage Day, slots 145 to 154, on month 9, day 24. Its single follow-on, 2017/9/25,
            // sits at slot 151, right after the 2017 record at 150, which moves 2018 to 2020 into
            // 152 to 154.
            j = j + 1;
            Holiday[j] = new RecordHoliday("Heritage Day", "2012/9/24", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Heritage Day", "2013/9/24", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Heritage Day", "2014/9/24", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Heritage Day", "2015/9/24", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Heritage Day", "2016/9/24", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Heritage Day", "2017/9/24", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Public Holiday", "2017/9/25", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Heritage Day", "2018/9/24", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Heritage Day", "2019/9/24", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Heritage Day", "2020/9/24", "South Africa");

            // Day of Reconciliation, slots 155 to 165, on month 12, day 16, with follow-ons on
            // 2012/12/17 and 2018/12/17. The first comes straight after the opening 2012 record,
            // so the 2013 record is already at 157 and the 2018 one at 162.
            j = j + 1;
            Holiday[j] = new RecordHoliday("Day of Reconciliation", "2012/12/16", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Public Holiday", "2012/12/17", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Day of Reconciliation", "2013/12/16", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Day of Reconciliation", "2014/12/16", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Day of Reconciliation", "2015/12/16", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Day of Reconciliation", "2016/12/16", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Day of Reconciliation", "2017/12/16", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Day of Reconciliation", "2018/12/16", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Public Holiday", "2018/12/17", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Day of Reconciliation", "2019/12/16", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Day of Reconciliation", "2020/12/16", "South Africa");

            // South African Christmas Day, slots 166 to 175, with a Public Holiday record on
            // 2016/12/26. That date is also the 2016 Day of Goodwill in the next block and the
            // date of the UK, Northern Ireland and Republic of Ireland records for that day, so
            // the table holds five records on 2016/12/26, two of them South African with different
            // names.
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2012/12/25", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2013/12/25", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2014/12/25", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2015/12/25", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2016/12/25", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Public Holiday", "2016/12/26", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2017/12/25", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2018/12/25", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2019/12/25", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2020/12/25", "South Africa");

            // Day of Goodwill, slots 176 to 184, the last South African block, with nine records
            // on month 12, day 26. The 56 earlier records plus 129 South African ones bring the
            // next free slot to 185.
            j = j + 1;
            Holiday[j] = new RecordHoliday("Day of Goodwill", "2012/12/26", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Day of Goodwill", "2013/12/26", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Day of Goodwill", "2014/12/26", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Day of Goodwill", "2015/12/26", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Day of Goodwill", "2016/12/26", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Day of Goodwill", "2017/12/26", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Day of Goodwill", "2018/12/26", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Day of Goodwill", "2019/12/26", "South Africa");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Day of Goodwill", "2020/12/26", "South Africa");

            // Northern Ireland Good Friday for 2006 to 2012 goes back to the seven-record pattern
            // at slots 185 to 191, with the same dates as the UK block at slots 49 to 55. Because
            // this part of the table is grouped by holiday rather than region, the Northern
            // Ireland records for one year are spread over many blocks, so gathering them means
            // scanning the whole table.
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2006/4/14", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2007/4/6", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2008/3/21", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2009/4/10", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2010/4/2", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2011/4/22", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2012/4/6", "Northern Ireland");

            // UK Late Summer Holiday, slots 192 to 198, with dates that move between 8/25 in 2008
            // and 8/31 in 2009. Like the other moving holidays, they are stored as literal text
            // for each year.
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2006/8/28", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2007/8/27", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2008/8/25", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2009/8/31", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2010/8/30", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2011/8/29", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2012/8/27", "United Kingdom");

            // Northern Ireland Late Summer Holiday, slots 199 to 205, repeating the UK dates.
            // Because each region has its own record rather than sharing one, changing a date for
            // one region leaves the other untouched.
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2006/8/28", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2007/8/27", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2008/8/25", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2009/8/31", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2010/8/30", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2011/8/29", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2012/8/27", "Northern Ireland");

            // UK May Day Bank Holiday, slots 206 to 212, with dates between 5/1 and 5/7. The
            // Republic of Ireland block named May Bank Holiday uses the same seven dates under a
            // different name, so matching this holiday across regions by name would need both
            // texts.
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2006/5/1", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2007/5/7", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2008/5/5", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2009/5/4", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2010/5/3", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2011/5/2", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2012/5/7", "United Kingdom");

            // Northern Ireland May Day Bank Holiday, slots 213 to 219, with the same dates as the
            // UK block; its 2010 record sits at 213 + 4 = 217.
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2006/5/1", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2007/5/7", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2008/5/5", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2009/5/4", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2010/5/3", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2011/5/2", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2012/5/7", "Northern Ireland");

            // UK New Year's Day, slots 220 to 226, on 1/1 for 2006 to 2012. For 2012 this gives
            // UK, Northern Ireland, Republic of Ireland and South African records on the same text
            // 2012/1/1, and only the South African one is followed by a separate Public Holiday on
            // 2012/1/2.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2006/1/1", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2007/1/1", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2008/1/1", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2009/1/1", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2010/1/1", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2011/1/1", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2012/1/1", "United Kingdom");

            // Northern Ireland New Year's Day, slots 227 to 233, written with an unpadded day as
            // 1/1. From 2013 onward the New Year's Day records are written with a padded day, such
            // as 2013/1/01, so the two periods use different text forms for the same kind of date.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2006/1/1", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2007/1/1", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2008/1/1", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2009/1/1", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2010/1/1", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2011/1/1", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2012/1/1", "Northern Ireland");

            // UK Spring Bank Holiday, slots 234 to 240, with dates between 5/25 in 2009 and 5/31
            // in 2010, each stored as given.
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2006/5/29", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2007/5/28", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2008/5/26", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2009/5/25", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2010/5/31", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2011/5/30", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2012/5/28", "United Kingdom");

            // Northern Ireland Spring Bank Holiday, slots 241 to 247, repeating the UK dates; its
            // 2012 record, 2012/5/28, is the last of the seven at slot 247.
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2006/5/29", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2007/5/28", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2008/5/26", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2009/5/25", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2010/5/31", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2011/5/30", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2012/5/28", "Northern Ireland");

            // Northern Ireland St. Patrick's Day, slots 248 to 254, on 3/17 for every year from
            // 2006 to 2012. From 2013 the yearly blocks put some years on another day, such as
            // 2013/3/18, 2018/3/19 and 2019/3/18, so code cannot assume this name always goes with
            // 3/17.
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2006/3/17", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2007/3/17", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2008/3/17", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2009/3/17", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2010/3/17", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2011/3/17", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2012/3/17", "Northern Ireland");

            // Republic of Ireland records begin here, still seven per block for 2006 to 2012, with
            // Christmas Day at slots 255 to 261. Its region text is the fourth distinct value in
            // the table, alongside United Kingdom, Northern Ireland and South Africa.
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2006/12/25", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2007/12/25", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2008/12/25", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2009/12/25", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2010/12/25", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2011/12/25", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2012/12/25", "Republic of Ireland");

            // Republic of Ireland Easter Monday, slots 262 to 268, with the same seven dates as
            // the UK and Northern Ireland blocks, which makes three records on each of those days.
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2006/4/17", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2007/4/9", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2008/3/24", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2009/4/13", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2010/4/5", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2011/4/25", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2012/4/9", "Republic of Ireland");

            // June Holiday, slots 269 to 275, is stored for the Republic of Ireland only, with
            // dates between 6/1 in 2009 and 6/7 in 2010.
            j = j + 1;
            Holiday[j] = new RecordHoliday("June Holiday", "2006/6/5", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("June Holiday", "2007/6/4", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("June Holiday", "2008/6/2", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("June Holiday", "2009/6/1", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("June Holiday", "2010/6/7", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("June Holiday", "2011/6/6", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("June Holiday", "2012/6/4", "Republic of Ireland");

            // Republic of Ireland New Year's Day, slots 276 to 282; its 2006 record at slot 276
            // shares the text 2006/1/1 with the UK and Northern Ireland records at 220 and 227.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2006/1/1", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2007/1/1", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2008/1/1", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2009/1/1", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2010/1/1", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2011/1/1", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2012/1/1", "Republic of Ireland");

            // October Holiday, slots 283 to 289, is stored for the Republic of Ireland only, with
            // dates between 10/25 in 2010 and 10/31 in 2011.
            j = j + 1;
            Holiday[j] = new RecordHoliday("October Holiday", "2006/10/30", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("October Holiday", "2007/10/29", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("October Holiday", "2008/10/27", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("October Holiday", "2009/10/26", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("October Holiday", "2010/10/25", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("October Holiday", "2011/10/31", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("October Holiday", "2012/10/29", "Republic of Ireland");

            // Republic of Ireland St. Patrick's Day, slots 290 to 296, on 3/17 for each year from
            // 2006 to 2012, matching the Northern Ireland block at 248 to 254 date for date.
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2006/3/17", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2007/3/17", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2008/3/17", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2009/3/17", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2010/3/17", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2011/3/17", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2012/3/17", "Republic of Ireland");

            // St. Stephen's Day, slots 297 to 303, on 12/26 each year. These are the same dates as
            // UK and Northern Ireland Boxing Day under another name, so a search for the name
            // Boxing Day returns no Republic of Ireland record.
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Stephen's Day", "2006/12/26", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Stephen's Day", "2007/12/26", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Stephen's Day", "2008/12/26", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Stephen's Day", "2009/12/26", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Stephen's Day", "2010/12/26", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Stephen's Day", "2011/12/26", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Stephen's Day", "2012/12/26", "Republic of Ireland");

            // Republic of Ireland May Bank Holiday, slots 304 to 310; its 2007 and 2012 records
            // both fall on 5/7, the latest day in this block.
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Bank Holiday", "2006/5/1", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Bank Holiday", "2007/5/7", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Bank Holiday", "2008/5/5", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Bank Holiday", "2009/5/4", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Bank Holiday", "2010/5/3", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Bank Holiday", "2011/5/2", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Bank Holiday", "2012/5/7", "Republic of Ireland");

            // August Bank Holiday, slots 311 to 317, the last seven-record block; its dates, 8/1
            // to 8/7, come early in August, unlike the UK Late Summer Holiday. After it, 56 + 129
            // + 19 × 7 = 318 records are stored, so the yearly blocks start at slot 318.
            j = j + 1;
            Holiday[j] = new RecordHoliday("August Bank Holiday", "2006/8/7", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("August Bank Holiday", "2007/8/6", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("August Bank Holiday", "2008/8/4", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("August Bank Holiday", "2009/8/3", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("August Bank Holiday", "2010/8/2", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("August Bank Holiday", "2011/8/1", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("August Bank Holiday", "2012/8/6", "Republic of Ireland");

            // From here the layout switches to one block per region per year. The UK 2013 block
            // holds eight records in slots 318 to 325, in calendar order from New Year's Day to
            // Boxing Day. Some day fields are padded, as in 2013/1/01 and 2013/4/01, while others,
            // such as 2013/5/6, are not. Whatever reads these strings has to accept both forms,
            // and a text comparison against an unpadded date misses the padded ones.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2013/1/01", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2013/3/29", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2013/4/01", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2013/5/6", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2013/5/27", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2013/8/26", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2013/12/25", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2013/12/26", "United Kingdom");

            // UK 2014, slots 326 to 333. Padding varies inside the block, with 2014/1/01 padded
            // and 2014/5/5 unpadded.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2014/1/01", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2014/4/18", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2014/4/21", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2014/5/5", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2014/5/26", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2014/8/25", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2014/12/25", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2014/12/26", "United Kingdom");



            // UK 2015, slots 334 to 341. Boxing Day is stored as 2015/12/28 rather than on the
            // 26th, so a lookup on 2015/12/26 finds no UK record that year, while a lookup by the
            // name Boxing Day returns the 28th.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2015/1/01", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2015/4/03", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2015/4/06", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2015/5/4", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2015/5/25", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2015/8/31", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2015/12/25", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2015/12/28", "United Kingdom");


            // UK 2016, slots 342 to 350, is nine long because an extra record on 2016/12/27
            // follows Boxing Day. That one extra slot starts every later UK year one index later
            // than eight per year from 318 would give, so 2017 begins at 351 rather than 350.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2016/1/01", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2016/3/25", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2016/3/28", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2016/5/02", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2016/5/30", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2016/8/29", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2016/12/25", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2016/12/26", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Bank HoliDay", "2016/12/27", "United Kingdom");

            // UK 2017, slots 351 to 358, with New Year's Day stored on 2017/1/02 rather than 1/1,
            // so a lookup on 2017/1/1 finds no UK record.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2017/1/02", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2017/4/14", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2017/4/17", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2017/5/01", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2017/5/29", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2017/8/28", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2017/12/25", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2017/12/26", "United Kingdom");



            // UK 2018, slots 359 to 366. Good Friday on 2018/3/30 and Easter Monday on 2018/4/02
            // fall in different months, so grouping by month splits this pair.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2018/1/01", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2018/3/30", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2018/4/02", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2018/5/07", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2018/5/28", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2018/8/27", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2018/12/25", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2018/12/26", "United Kingdom");

            // UK 2019, slots 367 to 374. Its Good Friday text, 2019/4/19, also appears for
            // Northern Ireland, the Republic of Ireland and South Africa, giving four records on
            // that day.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2019/1/01", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2019/4/19", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2019/4/22", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2019/5/06", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2019/5/27", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2019/8/26", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2019/12/25", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2019/12/26", "United Kingdom");

            // UK 2020, slots 375 to 382, with Boxing Day stored on 2020/12/28, so no UK record is
            // dated 2020/12/26.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2020/1/01", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2020/4/10", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2020/4/13", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2020/5/04", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2020/5/25", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2020/8/31", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2020/12/25", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2020/12/28", "United Kingdom");

            // UK 2021, slots 383 to 390. Christmas Day and Boxing Day carry the later dates
            // 2021/12/27 and 2021/12/28, so neither 2021/12/25 nor 2021/12/26 has a UK record.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2021/1/01", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2021/4/02", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2021/4/05", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2021/5/03", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2021/5/31", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2021/8/30", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2021/12/27", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2021/12/28", "United Kingdom");



            // UK 2022, slots 391 to 398, with New Year's Day stored on 2022/1/03.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2022/1/03", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2022/4/15", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2022/4/18", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2022/5/02", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2022/5/30", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2022/8/29", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2022/12/25", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2022/12/26", "United Kingdom");



            // UK 2023, slots 399 to 406, the last UK year. No UK record is dated after 2023/12/26,
            // so lookups for later years find nothing for this region.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2023/1/02", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2023/4/07", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2023/4/10", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2023/5/01", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2023/5/29", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2023/8/28", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2023/12/25", "United Kingdom");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2023/12/26", "United Kingdom");



            // Northern Ireland yearly blocks start at slot 407. Each one repeats the UK records of
            // that year with the same dates, then adds Battle of the Boyne and St. Patrick's Day,
            // giving ten records; the 2013 block fills slots 407 to 416. Because those two come
            // after Boxing Day, these blocks are not in calendar order within the year.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2013/1/01", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2013/3/29", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2013/4/01", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2013/5/6", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2013/5/27", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2013/8/26", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2013/12/25", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2013/12/26", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Battle of the Boyne", "2013/7/12", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2013/3/18", "Northern Ireland");

            // Northern Ireland 2014, slots 417 to 426. Battle of the Boyne is stored on 2014/7/14
            // rather than 7/12, so a lookup on 2014/7/12 finds no record.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2014/1/01", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2014/4/18", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2014/4/21", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2014/5/5", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2014/5/26", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2014/8/25", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2014/12/25", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2014/12/26", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Battle of the Boyne", "2014/7/14", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2014/3/17", "Northern Ireland");

            // Northern Ireland 2015, slots 427 to 436, with Battle of the Boyne on 2015/7/13 and
            // Boxing Day on 2015/12/28, matching the UK block for the shared holidays.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2015/1/01", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2015/4/03", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2015/4/06", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2015/5/4", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2015/5/25", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2015/8/31", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2015/12/25", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2015/12/28", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Battle of the Boyne", "2015/7/13", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2015/3/17", "Northern Ireland");

            // Northern Ireland 2016, slots 437 to 447, is eleven long: the extra 2016/12/27 record
            // at 445 pushes Battle of the Boyne to 446 and St. Patrick's Day to 447, so 2017
            // starts at 448.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2016/1/01", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2016/3/25", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2016/3/28", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2016/5/02", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2016/5/30", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2016/8/29", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2016/12/25", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2016/12/26", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Bank HoliDay", "2016/12/27", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Battle of the Boyne", "2016/7/12", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2016/3/17", "Northern Ireland");

            // Northern Ireland 2017, slots 448 to 457, with New Year's Day on 2017/1/02 as in the
            // UK block.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2017/1/02", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2017/4/14", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2017/4/17", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2017/5/01", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2017/5/29", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2017/8/28", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2017/12/25", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2017/12/26", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Battle of the Boyne", "2017/7/12", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2017/3/17", "Northern Ireland");

            // Northern Ireland 2018, slots 458 to 467, with St. Patrick's Day stored on 2018/3/19
            // as the last record of the block.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2018/1/01", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2018/3/30", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2018/4/02", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2018/5/07", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2018/5/28", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2018/8/27", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2018/12/25", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2018/12/26", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Battle of the Boyne", "2018/7/12", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2018/3/19", "Northern Ireland");

            // Northern Ireland 2019, slots 468 to 477, with St. Patrick's Day on 2019/3/18, so
            // 2019/3/17 has no Northern Ireland record.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2019/1/01", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2019/4/19", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2019/4/22", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2019/5/06", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2019/5/27", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2019/8/26", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2019/12/25", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2019/12/26", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Battle of the Boyne", "2019/7/12", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2019/3/18", "Northern Ireland");

            // Northern Ireland 2020, slots 478 to 487, with Battle of the Boyne on 2020/7/13 and
            // Boxing Day on 2020/12/28.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2020/1/01", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2020/4/10", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2020/4/13", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2020/5/04", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2020/5/25", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2020/8/31", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2020/12/25", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2020/12/28", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Battle of the Boyne", "2020/7/13", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2020/3/17", "Northern Ireland");

            // Northern Ireland 2021, slots 488 to 497, with Christmas Day on 2021/12/27 and Boxing
            // Day on 2021/12/28, as in the UK block.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2021/1/01", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2021/4/02", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2021/4/05", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2021/5/03", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2021/5/31", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2021/8/30", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2021/12/27", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2021/12/28", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Battle of the Boyne", "2021/7/12", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2021/3/17", "Northern Ireland");

            // Northern Ireland 2022, slots 498 to 507, with New Year's Day on 2022/1/03.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2022/1/03", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2022/4/15", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2022/4/18", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2022/5/02", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2022/5/30", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2022/8/29", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2022/12/25", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2022/12/26", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Battle of the Boyne", "2022/7/12", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2022/3/17", "Northern Ireland");

            // Northern Ireland 2023, the last Northern Ireland year, puts nine records in slots
            // 508 to 516.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2023/1/02", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2023/4/07", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2023/4/10", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Day Bank Holiday", "2023/5/01", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Spring Bank Holiday", "2023/5/29", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Late Summer Holiday", "2023/8/28", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2023/12/25", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Boxing Day", "2023/12/26", "Northern Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Battle of the Boyne", "2023/7/12", "Northern Ireland");

            // Although set apart by a blank line, this is still one increment followed by one
            // store, so St. Patrick's Day lands at 517 and the 2023 block ends with ten records
            // like the other plain years.
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2023/3/17", "Northern Ireland");

            // Republic of Ireland yearly blocks start at slot 518. Unlike the Northern Ireland
            // blocks, they list St. Patrick's Day in calendar order, second after New Year's Day,
            // and hold ten records per year; 2013 fills slots 518 to 527, with St. Patrick's Day
            // on 2013/3/18.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2013/1/01", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2013/3/18", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2013/3/29", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2013/4/01", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Bank Holiday", "2013/5/6", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("June Holiday", "2013/6/03", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("August Bank Holiday", "2013/8/05", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("October Holiday", "2013/10/28", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2013/12/25", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Stephen's Day", "2013/12/26", "Republic of Ireland");

            // Republic of Ireland 2014, slots 528 to 537. May Bank Holiday is written 2014/5/05
            // here, while the UK and Northern Ireland records for the same day are written
            // 2014/5/5, so text comparison treats them as different dates.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2014/1/01", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2014/3/17", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2014/4/18", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2014/4/21", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Bank Holiday", "2014/5/05", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("June Holiday", "2014/6/02", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("August Bank Holiday", "2014/8/04", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("October Holiday", "2014/10/27", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2014/12/25", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Stephen's Day", "2014/12/26", "Republic of Ireland");

            // Republic of Ireland 2015, slots 538 to 547, with St. Stephen's Day stored on
            // 2015/12/28, the same day as the UK and Northern Ireland Boxing Day records.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2015/1/01", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2015/3/17", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2015/4/03", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2015/4/06", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Bank Holiday", "2015/5/04", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("June Holiday", "2015/6/01", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("August Bank Holiday", "2015/8/03", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("October Holiday", "2015/10/26", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2015/12/25", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Stephen's Day", "2015/12/28", "Republic of Ireland");

            // Republic of Ireland 2016, slots 548 to 558, is eleven long because the extra
            // 2016/12/27 record at slot 558 follows St. Stephen's Day, so 2017 starts at 559.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2016/1/01", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2016/3/17", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2016/3/25", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2016/3/28", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Bank Holiday", "2016/5/02", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("June Holiday", "2016/6/06", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("August Bank Holiday", "2016/8/01", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("October Holiday", "2016/10/31", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2016/12/25", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Stephen's Day", "2016/12/26", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Bank HoliDay", "2016/12/27", "Republic of Ireland");

            // Republic of Ireland 2017, slots 559 to 568, with New Year's Day on 2017/1/02.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2017/1/02", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2017/3/17", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2017/4/14", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2017/4/17", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Bank Holiday", "2017/5/01", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("June Holiday", "2017/6/05", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("August Bank Holiday", "2017/8/07", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("October Holiday", "2017/10/30", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2017/12/25", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Stephen's Day", "2017/12/26", "Republic of Ireland");

            // Republic of Ireland 2018, slots 569 to 578, with St. Patrick's Day on 2018/3/19 at
            // slot 570.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2018/1/01", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2018/3/19", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2018/3/30", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2018/4/02", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Bank Holiday", "2018/5/07", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("June Holiday", "2018/6/04", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("August Bank Holiday", "2018/8/06", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("October Holiday", "2018/10/29", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2018/12/25", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Stephen's Day", "2018/12/26", "Republic of Ireland");

            // Republic of Ireland 2019, slots 579 to 588, with St. Patrick's Day on 2019/3/18 at
            // slot 580.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2019/1/01", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2019/3/18", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2019/4/19", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2019/4/22", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Bank Holiday", "2019/5/06", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("June Holiday", "2019/6/03", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("August Bank Holiday", "2019/8/05", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("October Holiday", "2019/10/28", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2019/12/25", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Stephen's Day", "2019/12/26", "Republic of Ireland");

            // Republic of Ireland 2020, slots 589 to 598, with St. Stephen's Day on 2020/12/28.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2020/1/01", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2020/3/17", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2020/4/10", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2020/4/13", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Bank Holiday", "2020/5/04", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("June Holiday", "2020/6/01", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("August Bank Holiday", "2020/8/03", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("October Holiday", "2020/10/26", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2020/12/25", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Stephen's Day", "2020/12/28", "Republic of Ireland");

            // Republic of Ireland 2021, slots 599 to 608, with Christmas Day on 2021/12/27 and St.
            // Stephen's Day on 2021/12/28.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2021/1/01", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2021/3/17", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2021/4/02", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2021/4/05", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Bank Holiday", "2021/5/03", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("June Holiday", "2021/6/07", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("August Bank Holiday", "2021/8/02", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("October Holiday", "2021/10/25", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2021/12/27", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Stephen's Day", "2021/12/28", "Republic of Ireland");

            // Republic of Ireland 2022, slots 609 to 618, with New Year's Day on 2022/1/03.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2022/1/03", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2022/3/17", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2022/4/15", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2022/4/18", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Bank Holiday", "2022/5/02", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("June Holiday", "2022/6/06", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("August Bank Holiday", "2022/8/01", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("October Holiday", "2022/10/31", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2022/12/25", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Stephen's Day", "2022/12/26", "Republic of Ireland");

            // Republic of Ireland 2023, slots 619 to 628, is the final block. After its last store
            // j is 628, so SetHoliday has written 629 records. If index 628 or any lower one is
            // out of range for Holiday, the store throws and the method stops partway, leaving
            // earlier slots filled and later ones not.
            j = j + 1;
            Holiday[j] = new RecordHoliday("New Year's Day", "2023/1/02", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Patrick's Day", "2023/3/17", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Good Friday", "2023/4/07", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Easter Monday", "2023/4/10", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("May Bank Holiday", "2023/5/01", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("June Holiday", "2023/6/05", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("August Bank Holiday", "2023/8/07", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("October Holiday", "2023/10/30", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("Christmas Day", "2023/12/25", "Republic of Ireland");
            j = j + 1;
            Holiday[j] = new RecordHoliday("St. Stephen's Day", "2023/12/26", "Republic of Ireland");

        }
    }
}
