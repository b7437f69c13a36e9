/*
 * Transfer object for one answer option: its text, correct flag and owning question Id.
 */
using Abp.Application.Services.Dto;

namespace Peltafen.Compliance.Documents.Dto
{
    public class DocumentTestAnswerDto : EntityDto<long>
    {
        public string AnswerVale { get; set; }

        public bool CorrectAnswer { get; set; }

        public long DocumentTestQuestionId { get; set; }
    }
}
