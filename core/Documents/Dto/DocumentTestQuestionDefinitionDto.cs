/*
 * Transfer object for a test question of one document definition version, with its order, text,
 * type and points and its answer options nested, so a question and its answers travel together.
 */
using System.Collections.Generic;
using Abp.Application.Services.Dto;

namespace Peltafen.Compliance.Documents.Dto
{
    public class DocumentTestQuestionDefinitionDto : EntityDto<long>
    {
        public long DocumentDefinitionId { get; set; }

        public int QuestionOrder { get; set; }

        public string QuestionText { get; set; }

        public int QuestionType { get; set; }

        public decimal Points { get; set; }

        public List<DocumentTestAnswerDto> Answers { get; set; }
    }
}
