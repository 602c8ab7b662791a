/// <summary>
/// 서버 메세지 종류 : one value per request Net_ST sends (the server answers with the same value),
/// the messages the server pushes, and the error codes the server answers with. The names travel
/// on the wire as they are written here.
/// </summary>
public enum MSG_TYPE
{
	NONE,

	// 계정
	JOIN,
	LOGIN,
	SOCIAL_LOGIN,
	SOCIAL_LINK,
	LOGOUT,

	// 개인변수, 공용변수
	VALUE_GET,
	VALUE_SET,
	VALUE_ADD,
	PUBLIC_VALUE,

	// 순위
	RANK_INFO,
	RANK_MY,

	// 우편
	MAIL_LIST,
	MAIL_GET,
	MAIL_DEL,
	MAIL_ADMIN,

	// 인벤토리, 상점
	INVEN_DB,
	INVEN_NOW,
	INVEN_BUY,
	INVEN_MONEY,
	PAKAGE_DB,
	PAKAGE_BUY,
	GACHA_USE,

	// 기록, 추천게임
	LOG_ADD,
	OFFERWALL_VER,
	OFFERWALL_LIST,

	// 서버가 보내는 알림
	SERVER_ALERT,

	// 서버 에러 코드
	SERVER_MSG_FAIL,
	SERVER_MSG_BAD_CHUNK,
	SERVER_MSG_TYPE_NOT_FOUND,
	SERVER_MSG_EMPTY_PACKET,
	SERVER_MSG_SERVER_BUSY,
	SERVER_MSG_DUPLICATE_LOGIN,
	SERVER_MSG_BLOCK_USER,
	SERVER_MSG_LOGIN_FIRST,
	SERVER_MSG_LOG_OUT_FIRST,
	SERVER_MSG_REQ_INVALID_VAL,
	SERVER_MSG_NOT_FOUND_ID,
	SERVER_MSG_ALREADY_USE_VAL,
	SERVER_MSG_NO_PUSH_ID,
	SERVER_MSG_NO_OS_TYPE,
	SERVER_MSG_PASSWORD_WRONG,
	SERVER_MSG_NO_TASK_PERMISSION,
	SERVER_MSG_SOCIAL_TOKENS_EXPIRE,
	SERVER_MSG_DB_MAINTENANCE,
}
