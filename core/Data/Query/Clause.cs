/*
 * Holds a condition made of an expression, a value and an operator; the clause is immutable, while
 * its operator carries only a settable numeric ID.
 */
namespace Peltafen.Compliance.Data.Query
{
    public class Clause
    {
        public Clause(string expression, string value, Operator @operator)
        {
            Expression = expression;
            Value = value;
            Operator = @operator;
        }

        public string Expression { get; }

        public string Value { get; }

        public Operator Operator { get; }
    }

    public class Operator
    {
        public int ID { get; set; }
    }
}
