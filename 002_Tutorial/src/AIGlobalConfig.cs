using UnityEngine;

/// <summary>
/// Holds const values only. Because skill_use_log is a const false, code guarded by it can be
/// dropped by the compiler.
/// </summary>
class AIGlobalConfig
{
    // 목표 갱신 주기
    public const float check_behaviour_goal_tick = 0.1f;
	
	// 자동 전투의 path를 찾을 때 아주 가까운 곳은 무시한다.
    public const float path_ignore_dist = 5f;

	// 파괴 오브젝트 재탐색 필요 거리
    public const float breakable_recheck_range = 5f;

	// 몬스터 Target 거리 값이 이 값으로 나타낸 거리가 벗어나면 새로운 Goal을 갱신한다.
    public const float monster_recheck_range = 15f;

	// Skill 사용시 log 출력 여부
    public const bool skill_use_log = false;
}
