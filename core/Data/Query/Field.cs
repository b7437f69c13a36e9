namespace Peltafen.Compliance.Data.Query
{
    /// <summary>
    /// A field of a query: a value or a clause, with the clauses and fields under it.
    /// </summary>
    public class Field
    {
        public string Value { get; set; }

        public Clause Clause { get; set; }

        public bool HasClause => Clause != null;

        public StaleList<Field> Children { get; set; } = new StaleList<Field>();

        public StaleList<Clause> Clauses { get; set; } = new StaleList<Clause>();
    }
}
