namespace Fatty.Compat
{
    // Routes the food duration multiplier to the FoodDurationMultiplier mod when it is installed and resolved,
    // and to Fatty's own ConfigManager value otherwise.
    public static class FoodDuration
    {
        public static float GetMultiplier()
        {
            // Only trust the other mod when its reflection lookup succeeded; otherwise fall back to our own value.
            if (FoodDurationMultiplierCompat.IsInstalled && !FoodDurationMultiplierCompat.ResolveFailed)
            {
                float multiplier = FoodDurationMultiplierCompat.GetDurationMultiplier();
                if (multiplier > 0f && !FoodDurationMultiplierCompat.ResolveFailed)
                    return multiplier;
            }

            float own = Fatty.Configuration.ConfigManager.foodDurationMultiplier.Value;
            return own > 0f ? own : 1f;
        }

        // Per-benefit values, read from the FoodDurationMultiplier compatibility layer.
        public static float GetHealthBenefit()
        {
            return FoodDurationMultiplierCompat.GetBenefit(FoodDurationMultiplierCompat.Benefit.Health);
        }

        public static float GetStaminaBenefit()
        {
            return FoodDurationMultiplierCompat.GetBenefit(FoodDurationMultiplierCompat.Benefit.Stamina);
        }

        public static float GetEitrBenefit()
        {
            return FoodDurationMultiplierCompat.GetBenefit(FoodDurationMultiplierCompat.Benefit.Eitr);
        }
    }
}
