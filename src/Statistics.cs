/*
 * Serializable record of gameplay statistics kept in two layers: per-case values and "Total"
 * values that keep accumulating across cases. The Add methods write both layers. ResetStats clears
 * only the per-case layer. The derived properties scan the lists on every read, and the whole
 * object is what StatisticsSaver serializes.
 */
using Peldedex.Logs;
using System.Collections.Generic;

/// <summary>
/// A struct, so list entries cannot be changed in place; AddCountToRecipeInternal copies an entry,
/// increments it, and writes it back.
/// </summary>
[System.Serializable]
public struct CocktailCount
{
    public int RecipeId;
    public int Count;

    public CocktailCount(int recipeId, int count)
    {
        RecipeId = recipeId;
        Count = count;
    }
}

[System.Serializable]
public struct CustomerAffectionEarned
{
    public int CustomerId;
    public int AffectionEarned;

    public CustomerAffectionEarned(int customerId, int affection)
    {
        CustomerId = customerId;
        AffectionEarned = affection;
    }
}

[System.Serializable]
public class Statistics
{
    /// <summary>
    /// -1 in these three ids means no accusation has been recorded yet.
    /// </summary>
    public int AccusedKillerId = -1;
    public int MotiveClueId = -1;
    public int EvidenceClueId = -1;
    /// <summary>
    /// Filled from the calendar as CurrentDay + 1, so a CurrentDay of 0 is stored as 1.
    /// </summary>
    public int DayOfSubmission = 0;
    public int TotalDaysInCalendar = 0;
    public int CluesFound = 0;
    public float ServedAlcohol = 0;

    public List<CustomerAffectionEarned> CustomerAffectionEarned = new List<CustomerAffectionEarned>();
    public List<CocktailCount> CocktailCounts = new List<CocktailCount>();
    public List<int> SavedEavesdrops = new List<int>();
    public List<int> SavedCustomersFavouriteDrinkFound = new List<int>();

    /// <summary>
    /// These "Total" fields and the three id lists below are left untouched by ResetStats, so they
    /// span every case played.
    /// </summary>
    public List<CustomerAffectionEarned> CustomerAffectionEarnedTotal = new List<CustomerAffectionEarned>();
    public List<CocktailCount> CocktailCountsTotal = new List<CocktailCount>();
    public int CluesFoundTotal = 0;
    public float ServedAlcoholTotal = 0;
    public List<int> SuccessfulCases = new List<int>();


    public int MostServedCocktail
    {
        get
        {
            // Seeding Count with -1 lets any entry with a count of 0 or more win. Ties keep the
            // earliest entry: for [(5,2),(7,3),(9,3)] the result is 7. An empty list leaves
            // RecipeId at -1, which gives a warning and a return of -1.
            CocktailCount mostServedCocktail = new CocktailCount(-1,-1);
            foreach (CocktailCount count in CocktailCounts)
            {
                if (count.Count > mostServedCocktail.Count)
                {
                    mostServedCocktail = count;
                }
            }

            if (mostServedCocktail.RecipeId == -1)
            {
                Log.PostWarning("We served 0 cocktails throughout our playthrough, this would be impossible");
                return -1;
            }

            return mostServedCocktail.RecipeId;
        }
    }

    public int EndGameMostServedCocktail
    {
        get
        {
            // Same scan as MostServedCocktail, run over the cross-case list.
            CocktailCount mostServedCocktail = new CocktailCount(-1, -1);
            foreach (CocktailCount count in CocktailCountsTotal)
            {
                if (count.Count > mostServedCocktail.Count)
                {
                    mostServedCocktail = count;
                }
            }

            if (mostServedCocktail.RecipeId == -1)
            {
                Log.PostWarning("We served 0 cocktails throughout our playthrough, this would be impossible");
                return -1;
            }

            return mostServedCocktail.RecipeId;
        }
    }

    public int TotalCocktailsServed
    {
        get
        {
            // Returns 0 for an empty list; summed as int.
            int count = 0;
            foreach (CocktailCount cocktail in CocktailCounts)
            {
                count += cocktail.Count;
            }

            return count;
        }
    }

    public int EndGameTotalCocktailsServed
    {
        get
        {
            int count = 0;
            foreach (CocktailCount cocktail in CocktailCountsTotal)
            {
                count += cocktail.Count;
            }

            return count;
        }
    }

    public int HighestAffectionCustomer
    {
        get
        {
            // Seeding with int.MinValue lets a customer with only negative affection still be
            // chosen. Ties keep the first entry, and an empty list returns -1 after a warning.
            CustomerAffectionEarned highestAffection = new CustomerAffectionEarned(-1, int.MinValue);
            foreach (CustomerAffectionEarned customerAffection in CustomerAffectionEarned)
            {
                if (customerAffection.AffectionEarned > highestAffection.AffectionEarned)
                {
                    highestAffection = customerAffection;
                }
            }

            if (highestAffection.CustomerId == -1)
            {
                Log.PostWarning("We have no affection with anyone, might be possible but still weird");
                return -1;
            }
            return highestAffection.CustomerId;
        }
    }

    public int EndGameHighestAffectionCustomer
    {
        get
        {
            CustomerAffectionEarned highestAffection = new CustomerAffectionEarned(-1, int.MinValue);
            foreach (CustomerAffectionEarned customerAffection in CustomerAffectionEarnedTotal)
            {
                if (customerAffection.AffectionEarned > highestAffection.AffectionEarned)
                {
                    highestAffection = customerAffection;
                }
            }

            if (highestAffection.CustomerId == -1)
            {
                Log.PostWarning("We have no affection with anyone, might be possible but still weird");
                return -1;
            }
            return highestAffection.CustomerId;
        }
    }

    public float TotalAffectionEarned
    {
        get
        {
            // Integer affections are summed into a float.
            float total = 0;
            foreach (CustomerAffectionEarned customerAffection in CustomerAffectionEarned)
            {
                total += customerAffection.AffectionEarned;
            }

            return total;
        }
    }

    public float EndGameTotalAffectionEarned
    {
        get
        {
            float total = 0;
            foreach (CustomerAffectionEarned customerAffection in CustomerAffectionEarnedTotal)
            {
                total += customerAffection.AffectionEarned;
            }

            return total;
        }
    }

    /// <summary>
    /// Updates the per-case list and the total list. Only the total list is allowed to fire the
    /// achievement, so it fires the first time a recipe appears across all cases, not once per
    /// case.
    /// </summary>
    public void AddCountToRecipe(int recipeId)
    {
        AddCountToRecipeInternal(recipeId, CocktailCounts);
        AddCountToRecipeInternal(recipeId, CocktailCountsTotal, true);
    }

    private void AddCountToRecipeInternal(int recipeId, List<CocktailCount> currentList, bool throwEvent = false)
    {
        // Linear search by recipe id, returning early on a hit. Example: recipe 12 absent gives a
        // new (12,1) entry and fires the achievement if requested; a second call turns it into
        // (12,2) with no event.
        for (int i = 0, length = currentList.Count; i < length; i++)
        {
            if (recipeId == currentList[i].RecipeId)
            {
                CocktailCount count = currentList[i];
                count.Count++;
                currentList[i] = count;

                return;
            }
        }
        currentList.Add(new CocktailCount(recipeId, 1));

        if (throwEvent)
            SingleAchievementEvent.Trigger(PixelCrushers.CustomEnum.ESingleAchievement.NoCocktailRecipeFound);
    }

    /// <summary>
    /// Affection is added as given, so negative or zero values also create or update entries in
    /// both lists.
    /// </summary>
    public void AddAffectionEarned(int customerId, int affection)
    {
        AddAffectionEarnedInternal(customerId, affection, CustomerAffectionEarned);
        AddAffectionEarnedInternal(customerId, affection, CustomerAffectionEarnedTotal);
    }

    private void AddAffectionEarnedInternal(int customerId, int affection, List<CustomerAffectionEarned> currentList)
    {
        // Same find-or-append pattern as AddCountToRecipeInternal; a customer's first change
        // becomes a new entry holding that amount.
        for (int i = 0, length = currentList.Count; i < length; i++)
        {
            if (customerId == currentList[i].CustomerId)
            {
                CustomerAffectionEarned customerAffection = currentList[i];
                customerAffection.AffectionEarned += affection;
                currentList[i] = customerAffection;

                return;
            }
        }
        currentList.Add(new CustomerAffectionEarned(customerId, affection));
    }

    public void AddEavesdropToSavedEavesdrops(int customerId)
    {
        // The Contains check keeps ids unique, so the achievement fires only on the first add of
        // each id; the next two methods follow the same rule.
        if (!SavedEavesdrops.Contains(customerId))
        {
            SavedEavesdrops.Add(customerId);
            SingleAchievementEvent.Trigger(PixelCrushers.CustomEnum.ESingleAchievement.EavesdropFound);
        }
    }

    public void AddSavedCustomersFavouriteDrinkFound(int customerId)
    {
        if (!SavedCustomersFavouriteDrinkFound.Contains(customerId))
        {
            SavedCustomersFavouriteDrinkFound.Add(customerId);
            SingleAchievementEvent.Trigger(PixelCrushers.CustomEnum.ESingleAchievement.FavouriteCocktailFound);
        }
    }

    public void AddSuccessfulCase(int caseId)
    {
        if (!SuccessfulCases.Contains(caseId))
        {
            SuccessfulCases.Add(caseId);
            SingleAchievementEvent.Trigger(PixelCrushers.CustomEnum.ESingleAchievement.AccusationFullCorrectFound);
        }
    }

    /// <summary>
    /// Clears only per-case state. The two per-case lists are replaced with new instances rather
    /// than emptied.
    /// </summary>
    public void ResetStats()
    {
        AccusedKillerId = -1;
        MotiveClueId = -1;
        EvidenceClueId = -1;
        DayOfSubmission = 0;
        TotalDaysInCalendar = 0;
        CluesFound = 0;
        ServedAlcohol = 0;

        CustomerAffectionEarned = new List<CustomerAffectionEarned>();
        CocktailCounts = new List<CocktailCount>();
    }
}
