/*
 * Carries one scored entry for a user test: the test Id, a score and a list of answer Ids.
 */
using System.Collections.Generic;

namespace Peltafen.Compliance.Documents.Dto
{
    public class AnswerSelectedInputDto
    {
        public long UserTestId { get; set; }

        public decimal Score { get; set; }

        public List<long> CorrectAnswers { get; set; }
    }
}
